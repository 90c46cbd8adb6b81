/*
 * MessagingCenter message types with no payload; each holds only the string key its senders and
 * subscribers must pass, and each key equals its class name.
 */
namespace CALBEVEX.Mobile.Data
{
    public class StopLongRunningTaskMessage
    {
        public const string STOP_TASK_MESSAGE = "StopLongRunningTaskMessage";
    }

    public class PlayerStartedTaskMessage
    {
        public const string PLAYER_STARTED_TASK_MESSAGE = "PlayerStartedTaskMessage";
    }
    public class PlayerFinishedTaskMessage
    {
        public const string PLAYER_FINISHED_TASK_MESSAGE = "PlayerFinishedTaskMessage";
    }
}
