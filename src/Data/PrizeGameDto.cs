/*
 * Prize game name plus its banner image as raw bytes with a content type.
 */
namespace CALBEVEX.Mobile.Data
{
    public class PrizeGameDto
    {
        public string Name { get; set; }

        public byte[] BannerImage { get; set; }

        public string BannerImageContentType { get; set; }
    }
}
