/*
 * Builds the main page: a video view, a label showing the last GPS position, a note editor, and
 * three buttons that connect, switch camera and disconnect through
 * App.Instance.OpenTokStreamingVideo. While the page is shown it listens to
 * GpsDeviceService.Current and rewrites the label on each change. OnAppearing subscribes and
 * OnDisappearing unsubscribes, so the two must stay paired.
 */
using System;
using RalnoVia.NeverAlone.Controls;
using RalnoVia.NeverAlone.Devices;
using Xamarin.Forms;

namespace RalnoVia.NeverAlone
{
    public class HomePage : ContentPage
    {
        readonly Label _position = new Label { Text = "No GPS position yet" };
        GpsDeviceService _gps;

        public HomePage()
        {
            var connect = new Button { Text = "Connect" };
            connect.Clicked += async (sender, e) => await App.Instance.OpenTokStreamingVideo.Connect();
            var switchCamera = new Button { Text = "Switch camera" };
            switchCamera.Clicked += (sender, e) => App.Instance.OpenTokStreamingVideo.ChangeCamera();
            var disconnect = new Button { Text = "Disconnect" };
            disconnect.Clicked += (sender, e) => App.Instance.OpenTokStreamingVideo.DisconnectToSession();

            Content = new StackLayout
            {
                Children =
                {
                    new StreamingVideoView { HeightRequest = 240, BackgroundColor = Color.Black },
                    _position,
                    new ExtendedEditorControl { Placeholder = "Write a note", PlaceholderColor = Color.Gray, HasRoundedCorner = true },
                    connect,
                    switchCamera,
                    disconnect,
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The service is read on every appearance, so GpsDeviceService.Current must be set
            // before the page first appears.
            _gps = GpsDeviceService.Current;
            _gps.PositionChanged += ShowPosition;
            // Shows any position that is already known at once, instead of waiting for the next
            // change.
            ShowPosition(_gps, EventArgs.Empty);
        }

        protected override void OnDisappearing()
        {
            // Removes the handler that OnAppearing added, so a page that appears again is not
            // subscribed twice.
            _gps.PositionChanged -= ShowPosition;
            base.OnDisappearing();
        }

        void ShowPosition(object sender, EventArgs e)
        {
            var position = _gps.Position;
            // Position is null before the first fix, so until then the label keeps its initial
            // text.
            if (position != null)
                Device.BeginInvokeOnMainThread(() =>
                    _position.Text = $"Position: {position.Latitude:0.0000}, {position.Longitude:0.0000}");
        }
    }
}
