// Stand-in for FFImageLoading's Xamarin.Forms assembly: the CachedImage view (an Image, loaded by no
// renderer here) with the properties that the XAML sets, and the platform renderer's Init.
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        public IList<object> Transformations { get; } = new List<object>();
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
