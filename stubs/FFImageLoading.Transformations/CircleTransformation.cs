// Stand-in for FFImageLoading's transformations assembly: the circle transformation that the XAML names.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation
    {
        public double BorderSize { get; set; }
    }
}
