using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALBEVEX.Mobile.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// The CommandParameter of the view's tap recognizer: what the tapped view stands for.
        /// </summary>
        public static Task<T> FindAnyTapParameter<T>(this View view)
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            return Task.FromResult(tap?.CommandParameter is T parameter ? parameter : default);
        }
    }
}
