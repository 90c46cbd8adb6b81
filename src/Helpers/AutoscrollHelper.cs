using Xamarin.Forms;

namespace CALBEVEX.Mobile.Helpers
{
    public static class AutoscrollHelper
    {
        const double Step = 1;

        /// <summary>
        /// Moves the label one step to the left; once it has moved past the threshold it starts again
        /// from where it began.
        /// </summary>
        public static void Scroll(Label label, double threshold)
        {
            label.TranslationX = label.TranslationX > -threshold ? label.TranslationX - Step : 0;
        }
    }
}
