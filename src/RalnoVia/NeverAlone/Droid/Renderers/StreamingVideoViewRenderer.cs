using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RalnoVia.NeverAlone.Controls;
using static Android.Views.View;
using RalnoVia.NeverAlone.Devices;
using RalnoVia.NeverAlone.Droid.Service;
using Plugin.CurrentActivity;
using Android.App;
using Android.Graphics;
using Com.Opentok.Android;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

[assembly: ExportRenderer(typeof(StreamingVideoView), typeof(RalnoVia.NeverAlone.Droid.Renderers.StreamingVideoViewRenderer))]
namespace RalnoVia.NeverAlone.Droid.Renderers
{
    public class StreamingVideoViewRenderer : ViewRenderer<StreamingVideoView, global::Android.Views.View>
    {
        private AndroidStreamingVideoService _openTokStreaming;

        public StreamingVideoViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        private void AddFakeView()
        {
            var nativeView = new global::Android.Views.View(Context);
            nativeView.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            SetNativeControl(nativeView);
        }

        private void AddVideoView()
        {
            if (_openTokStreaming.StreamView != null)
            {
                SetNativeControl(_openTokStreaming.StreamView);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<StreamingVideoView> e)
        {
            if (e.NewElement != null)
            {
                _openTokStreaming = (AndroidStreamingVideoService)App.Instance.OpenTokStreamingVideo;

                if (_openTokStreaming.StreamView == null)
                {
                    AddFakeView();
                    // The handler property holds one action, so only the renderer that set it last
                    // is notified.
                    _openTokStreaming.PublisherReadyHandler = OnPublisherReady;
                }
                else
                {
                    AddVideoView();
                }
            }

            base.OnElementChanged(e);
        }

        private void OnPublisherReady()
        {
            AddVideoView();
        }
    }
}
