/*
 * MessagingCenter message pairing content text with a URL under the UPDATE_UI_TASK_MESSAGE key;
 * the constructor sets both.
 */
namespace CALBEVEX.Mobile.Data
{
    public class UpdateUITaskMessage
    {
        public const string UPDATE_UI_TASK_MESSAGE = "UpdateUITaskMessage";
        public string Content { get; set; }
        public string Url { get; set; }

        public UpdateUITaskMessage(string content, string url)
        {
            Content = content;
            Url = url;
        }
    }
}
