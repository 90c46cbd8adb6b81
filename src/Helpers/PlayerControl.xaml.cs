/*
 * Drives a compact audio bar that starts and stops a stream by sending messages and reacts to
 * messages from the playback side. Play shows a spinner and sends a start message. When the
 * started message arrives, the spinner gives way to the button and the bar shows. A finished
 * message hides it again. While playing, a timer moves the title every 20 ms until playback stops
 * or the app sleeps.
 */
using CALBEVEX.Mobile.Data;
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEVEX.Mobile.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayerControl : ContentView
    {
        /// <summary>
        /// Resting offset of the title, read once after layout is built, so every reset can return
        /// the label here.
        /// </summary>
        readonly double translationX;
        public bool IsPlaying { get; set; }

        public PlayerControl()
        {
            InitializeComponent();
            Subscribe();

            // iOS resolves the image without the extension; other platforms need the file name
            // with .png.
            PlayStopImage.Source = Device.RuntimePlatform == Device.iOS
                ? ImageSource.FromFile("controlStopButton")
                : ImageSource.FromFile("controlStopButton.png");
            
            translationX = TitleLabel.TranslationX;
        }

        void Subscribe()
        {
            MessagingCenter.Subscribe<PlayerStartedTaskMessage>(this, nameof(PlayerStartedTaskMessage), (message) =>
            {
                SetIsLoading(false);
                Show();
            });

            MessagingCenter.Subscribe<PlayerFinishedTaskMessage>(this, nameof(PlayerFinishedTaskMessage), (message) =>
            {
                StopAndHide();
            });
        }

        public string AudioUrl { get; set; }
        public string StreamImage { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        public bool IsScrollable { get; set; }

        async void ArrowImgTapped(object sender, EventArgs e)
        {
            await App.PlayerManager.Open();
        }

        void PlayStopTapped(object sender, EventArgs e)
        {
            if (IsPlaying)
                Stop();
            else
                Play();
        }

        void Play()
        {
            IsPlaying = true;

            SetIsLoading(true);
            MessagingCenter.Send(new StartLongRunningTaskMessage(AudioUrl, Title, Description), nameof(StartLongRunningTaskMessage));

            // IsScrollable stays true while a timer runs, so a repeat call does not start a second
            // timer.
            if (!IsScrollable)
                SetAutoScroll();
        }

        public void Play(string streamUrl, string title, string description)
        {
            // Stopping first ends any earlier stream and resets the title before the new one is
            // requested.
            Stop();

            IsVisible = IsPlaying = true;

            AudioUrl = streamUrl;
            Title = title;
            DescriptionLabel.Text = Description = description;
            SetIsLoading(true);
            MessagingCenter.Send(new StartLongRunningTaskMessage(AudioUrl, Title, Description), nameof(StartLongRunningTaskMessage));

            if (!IsScrollable)
                SetAutoScroll();
        }

        public void UpdateUI(PlayerItem item, bool isOpenable)
        {
            Device.BeginInvokeOnMainThread(() => {
                TitleLabel.Text = Title = item.ItemTitle ?? "";
                TitleLabel.TranslationX = translationX;

                // The threshold grows 8.5 per character; a 20-character title gives 170.
                scrollThreshold = Title.Length * 8.5;
            });

            // Unlike the label updates above, this runs on the caller's thread, not inside the
            // main-thread block.
            OpenPlayerArrow.IsVisible = isOpenable;
        }

        public void Stop()
        {
            IsPlaying = IsVisible = false;

            TitleLabel.TranslationX = translationX;

            MessagingCenter.Send(new StopLongRunningTaskMessage(), nameof(StopLongRunningTaskMessage));
        }

        /// <summary>
        /// Sends no stop message, because the playback side has already reported that it finished.
        /// </summary>
        void StopAndHide()
        {
            IsPlaying = IsVisible = false;

            TitleLabel.TranslationX = translationX;
        }

        void Show()
        {
            IsPlaying = IsVisible = true;
        }

        void SetIsLoading(bool isLoading)
        {
            // Until the service reports that playback started, a spinner stands in for the button.
            LoadingIndicator.IsVisible = LoadingIndicator.IsRunning = isLoading;
            PlayStopImage.IsVisible = !isLoading;
        }

        const double AutoScrollDelay = 20;
        double scrollThreshold;

        public void SetAutoScroll()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(AutoScrollDelay), () =>
            {
                AutoscrollHelper.Scroll(TitleLabel, scrollThreshold);

                // Returning false ends the timer, and the false flag lets the next Play start a
                // fresh one.
                IsScrollable = IsPlaying && !App.IsSleeping;

                return IsScrollable;
            });
        }
    }
}
