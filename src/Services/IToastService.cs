/*
 * Platform hook for brief on-screen messages, long or short.
 */
namespace CALBEVEX.Mobile.Services
{
    public interface IToastService
    {
        void LongToast(string message);

        void ShortToast(string message);
    }
}
