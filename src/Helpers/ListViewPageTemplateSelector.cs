/*
 * Picks a row template: items that implement IAd with IsAd true get AdTemplate; every other item
 * gets StreamTemplate, including items that are not IAd.
 */
using CALBEVEX.Mobile.Data;
using Xamarin.Forms;

namespace CALBEVEX.Mobile.Helpers
{
    public class ListViewPageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AdTemplate { get; set; }

        public DataTemplate StreamTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is IAd ad && ad.IsAd ? AdTemplate : StreamTemplate;
        }
    }
}
