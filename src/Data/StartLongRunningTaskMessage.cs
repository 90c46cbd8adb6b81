/*
 * Three message types carry the stream URL, title and description kept by BaseMusicDetails, and
 * each has a constant string key naming its kind.
 */
namespace CALBEVEX.Mobile.Data
{
    public class StartLongRunningTaskMessage : BaseMusicDetails
    {
        /// <summary>
        /// The key equals the class name, so the kind can be referenced without a repeated literal.
        /// </summary>
        public const string START_TASK_MESSAGE = "StartLongRunningTaskMessage";

        public StartLongRunningTaskMessage(string streamUrl, string title, string description)
            : base(streamUrl, title, description)
        {

        }
    }

    /// <summary>
    /// Same shape as the start message; only the type and its key differ.
    /// </summary>
    public class PlayerVolumeDownTaskMessage : BaseMusicDetails
    {
        public const string PLAYER_VOLUME_DOWN_TASK_MESSAGE = "PlayerVolumeDownTaskMessage";

        public PlayerVolumeDownTaskMessage(string streamUrl, string title, string description)
            : base(streamUrl, title, description)
        {

        }
    }

    public class PlayerVolumeUpTaskMessage : BaseMusicDetails
    {
        public const string PLAYER_VOLUME_UP_TASK_MESSAGE = "PlayerVolumeUpTaskMessage";

        public PlayerVolumeUpTaskMessage(string streamUrl, string title, string description)
            : base(streamUrl, title, description)
        {

        }
    }
}
