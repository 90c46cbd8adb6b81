/*
 * Android ICloseService found through DependencyService; Close ends the whole process at once via
 * JavaSystem.Exit.
 */
using CALBEVEX.Mobile.Services;
using Java.Lang;

[assembly: Xamarin.Forms.Dependency(typeof(CALBEVEX.Mobile.Droid.AndroidCloseService))]
namespace CALBEVEX.Mobile.Droid
{
    public class AndroidCloseService : ICloseService
    {
        public void Close()
        {
            JavaSystem.Exit(0);
        }
    }
}
