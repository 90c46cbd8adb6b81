namespace CALBEVEX.Mobile.Helpers
{
    public static class Constants
    {
        public const string APPLICATION_ID = "CALBEVEX.Mobile";

        /// <summary>
        /// The tab icons that the app ships.
        /// </summary>
        public static readonly string[] SUPPORTED_ICONS = { "streamovi", "vesti", "top_lista", "glasanje", "nagradna_igra" };
    }
}
