/*
 * Kinds of tab that the app description can ask for.
 */
namespace CALBEVEX.Mobile.Data
{
    public enum TabType
    {
        Stream,
        Info,
        Playlist,
        PrizeGame,
        Interactive
    }
}
