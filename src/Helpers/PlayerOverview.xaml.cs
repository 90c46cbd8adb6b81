/*
 * A Xamarin.Forms view showing the current player item: its title, a placeholder image, an
 * optional banner and a tappable history list. Show makes it visible and fills it through
 * UpdateUI. One UpdateUI overload takes history from the item; the other downloads a page and
 * reads history from an HTML table on a background continuation. The arrow tap and swipe ask
 * App.PlayerManager to hide the details, and another handler stops playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEVEX.Mobile.Helpers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlayerOverview : ContentView
	{
		/// <summary>
		/// Last item displayed; a later update whose ItemTitle matches it is skipped.
		/// </summary>
		PlayerItem _item;
		public PlayerOverview()
		{
			InitializeComponent();
		}

		public void Show(PlayerItem item)
		{
			IsVisible = true;
			if (item != null)
			{
				UpdateUI(item);
			}
		}

		public void Hide()
		{
			IsVisible = false;
		}

		public void UpdateUI(PlayerItem item)
		{
			if (_item != null && _item.ItemTitle == item.ItemTitle)
				return;
			
			_item = item;

			ItemTitle.Text = item.Performer + " - " + item.Title;
			ItemImage.Source = "player_missing_img.png";

			if (item.History?.Count > 0)
			{
				History.ItemsSource = item.History.Select(h => new MusicLabel(h));
				// Removing before adding keeps one handler attached across repeated updates.
				History.ItemTapped -= ItemSelected;
				History.ItemTapped += ItemSelected;
			}

			if (!String.IsNullOrEmpty(item.BannerImage))
			{
				Image.Source = new UriImageSource()
				{
					Uri = new Uri(item.BannerImage + "?type=PlayerBanner"),
					CachingEnabled = App.IsCachingEnabled
				};
			}
		}

		public void UpdateUI(PlayerItem item, string url)
		{
			if (_item != null && _item.ItemTitle == item.ItemTitle)
				return;

			// The download runs without being awaited, so the title and images below are set
			// before the history arrives.
			WebService.GetStringAsync(url).ContinueWith(async task =>
			{
				var content = await task;
				try
				{
					var tableMatch = System.Text.RegularExpressions.Regex.Match(content, @"<table.*>.*<\/table>");
					if (tableMatch.Success)
					{
						var doc = XDocument.Parse(tableMatch.Value);
						var historyItems = new List<MusicLabel>();
						// The first two rows are skipped, and each later row gives the text of its
						// last cell; a five-row table yields three labels.
						foreach (var element in doc.Descendants("tr").Skip(2))
						{
							historyItems.Add(new MusicLabel(element.Descendants("td").Last().Value));
						}

						// The continuation may run off the UI thread, so the list is updated on
						// the main thread.
						Device.BeginInvokeOnMainThread(() =>
						{
							History.ItemsSource = historyItems;
							History.ItemTapped -= ItemSelected;
							History.ItemTapped += ItemSelected;
						});
					}
				}
				catch(Exception)
				{

				}
			});

			ItemImage.Source = "player_missing_img.png";
			ItemTitle.Text = item.Title;

			if (!String.IsNullOrEmpty(item.BannerImage))
			{
				Image.Source = new UriImageSource()
				{
					Uri = new Uri(item.BannerImage + "?type=PlayerBanner"),
					CachingEnabled = App.IsCachingEnabled
				};
			}

			_item = item;
		}

		void ItemSelected(object sender, ItemTappedEventArgs args)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (args.Item == null)
					return;

				// Clearing the selection removes the highlight after each tap.
				History.SelectedItem = null;
			});
		}

		async void ArrowImgTapped(object sender, EventArgs e)
		{
			await App.PlayerManager.HidePlayerDetails();
		}
		async void OnSwiped(object sender, SwipedEventArgs e)
		{
			await App.PlayerManager.HidePlayerDetails();
		}

		void StopPlayer(object sender, EventArgs e)
		{
			App.PlayerManager.StopPlayer();
		}
	}
}
