using System.Net.Http;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Extensions;
using CALBEVEX.Mobile.Helpers;
using FFImageLoading;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEVEX.Mobile.Pages
{
	public partial class PlaylistPage : BaseContentPage
	{
	}
}
