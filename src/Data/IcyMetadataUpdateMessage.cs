/*
 * MessagingCenter message carrying one stream title under the MESSAGE key; the constructor sets
 * Title, which stays writable.
 */
namespace CALBEVEX.Mobile.Data
{
    public class IcyMetadataUpdateMessage
    {
        public const string MESSAGE = "IcyMetadataUpdateMessage";
        public string Title { get; set; }

        public IcyMetadataUpdateMessage(string title)
        {
            Title = title;
        }
    }
}
