namespace CALBEVEX.Mobile.Helpers
{
    /// <summary>
    /// A page that handles the back button itself first; true when it did.
    /// </summary>
    public interface IBack
    {
        bool OnBackButtonPressed();
    }
}
