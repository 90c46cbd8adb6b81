/*
 * Platform hook that MainTabbedPage calls to close the app.
 */
namespace CALBEVEX.Mobile.Services
{
    public interface ICloseService
    {
        void Close();
    }
}
