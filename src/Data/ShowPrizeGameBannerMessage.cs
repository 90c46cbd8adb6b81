/*
 * MessagingCenter payload wrapping one PrizeGameDto, sent and subscribed under the MESSAGE key.
 */
namespace CALBEVEX.Mobile.Data
{
    public class ShowPrizeGameBannerMessage
    {

        public const string MESSAGE = "ShowPrizeGameBannerMessage";
        public PrizeGameDto PrizeGame { get; set; }
        public ShowPrizeGameBannerMessage(PrizeGameDto prizeGame)
        {
            PrizeGame = prizeGame;
        }
    }
}
