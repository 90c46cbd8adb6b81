namespace CALBEVEX.Mobile.Data
{
    /// <summary>
    /// A list entry that may be the tab's ad instead of content.
    /// </summary>
    public interface IAd
    {
        bool IsAd { get; }
    }
}
