namespace CALBEVEX.Mobile.Data
{
    /// <summary>
    /// Anything the player can play: HistoryUrl, when set, names the page of what has been played.
    /// </summary>
    public interface IPlayable
    {
        string AudioUrl { get; }

        string Title { get; }

        string Description { get; }

        string HistoryUrl { get; }
    }
}
