/*
 * Android IToastService found through DependencyService; both methods build a toast on the
 * application context, so no activity is needed, and they differ only in display length.
 */
using Android.App;
using Android.Widget;
using CALBEVEX.Mobile.Services;

[assembly: Xamarin.Forms.Dependency(typeof(CALBEVEX.Mobile.Droid.AndroidToastService))]
namespace CALBEVEX.Mobile.Droid
{
    public class AndroidToastService :IToastService
    {
        public void LongToast(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortToast(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
