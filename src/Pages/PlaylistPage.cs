/*
 * Shows one tab's items as a playlist and lets the user like items, keeping the liked ids on the
 * device. The constructor stores the tab and sets the page title and icon. InitPage must run
 * afterwards to build the view, load saved likes and fill Playlists, with an optional ad row
 * first. Selecting a row opens the tab's ad link or hands the item to the player manager. Tapping
 * a like image toggles that id in the shared likes set and saves the set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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
        public ObservableCollection<PlaylistDto> Playlists { get; } = new ObservableCollection<PlaylistDto>();
        private const string Likes= "Likes";
        private readonly TabDto tab;
        /// <summary>
        /// Holds item ids as strings, so every lookup compares against item.Id.ToString().
        /// </summary>
        private HashSet<string> likes = new HashSet<string>();

        public PlaylistPage(TabDto tab)
        {
            BindingContext = this;
            this.tab = tab;
            Title = tab.Name;
            IconImageSource = tab.SupportedIconOrDefault();
        }

        public override void InitPage()
        {
            InitializeComponent();
            // A missing key gives an empty string; if deserializing yields null, an empty set is
            // used instead.
            this.likes = JsonConvert.DeserializeObject<HashSet<string>>(Preferences.Get(Likes, string.Empty)) ??
                         new HashSet<string>();
            if (tab.HasAd)
            {
                // Inserted before the items are added, so the ad row always sits at the top.
                Playlists.Insert(0, new PlaylistDto {IsAd = true, Url = $"https://portal.example/api/TabControllerApi/ad/{tab.Id}"});
            }

            foreach (var item in tab.Items)
                Playlists.Add(new PlaylistDto { Id = item.Id, Title = item.Title, Description = item.Description, Ordinal = $"{item.Ordinal}.", LikeIcon = likes.Contains(item.Id.ToString()) ? "like.png" : "noLike.png"});
            ElementToHide = PlaylistContainer;
            PageMainGrid = MainGrid;
        }

        private async void PlaylistContainer_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            var playList = e.SelectedItem as PlaylistDto;
            // Clearing SelectedItem below raises this handler again with a null item, which this
            // check ignores.
            if (playList != null)
            {
                if (playList.IsAd)
                {
                    if (!string.IsNullOrEmpty(tab.AdLink))
                    {
                        Device.OpenUri(new Uri(tab.AdLink));
                    }
                    listView.SelectedItem = null;
                    return;
                }
                await App.PlayerManager.PlayOrStop(playList);
            }
            listView.SelectedItem = null;
        }

        private async void Like(object sender, EventArgs args)
        {
            var image = (Image) sender;
            var id = await image.FindAnyTapParameter<object>();

            // The ad row is skipped because it has no item id; First throws if no row matches.
            var playlist = Playlists.Where(p => !p.IsAd).First(p => p.Id.ToString() == id.ToString());
            if (likes.Contains(id.ToString()))
            {
                likes.Remove(id.ToString());
                playlist.LikeIcon = "noLike.png";
                SaveLikesInPreferences();
            }
            else
            {
                likes.Add(id.ToString());
                playlist.LikeIcon = "like.png";
                SaveLikesInPreferences();
            }
        }

        private void SaveLikesInPreferences()
        {
            // The whole set is rewritten on every toggle.
            Preferences.Set(Likes, JsonConvert.SerializeObject(likes));
        }
    }
}
