using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.Locations;
using AndroidHost;
using RalnoVia.NeverAlone;
using RalnoVia.NeverAlone.Controls;
using RalnoVia.NeverAlone.Devices;
using RalnoVia.NeverAlone.Droid.Renderers;
using Renriro.LocationServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>NeverAlone as the host starts it: MainActivity on the stand-in phone.</summary>
public class AppTests
{
    readonly Phone _phone = new Phone();
    /// <summary>
    /// Obtained by the same call Phone.Command makes for "gps on" and "gps off", so the constructor
    /// switches the provider the way a user command would.
    /// </summary>
    readonly LocationManager _locations = LocationManager.FromContext(Android.App.Application.Context);

    public AppTests()
    {
        // Switched on before Launch because an earlier test may have left it off.
        // WithGpsOffAtStartNoUpdatesAreRequested shows that the provider's state at start changes
        // what the app does.
        _locations.SetProviderEnabled(LocationManager.GpsProvider, true);
        _phone.Launch(null);
    }

    /// <summary>
    /// Single throws when there is no element of type T, or more than one, so every use also
    /// asserts that the page holds exactly one.
    /// </summary>
    T Element<T>() => _phone.Page.Descendants().OfType<T>().Single();

    StreamingVideoService Video => App.Instance.OpenTokStreamingVideo;

    [Fact]
    public void StartShowsHomePageWithBothRenderers()
    {
        Assert.IsType<HomePage>(App.Instance.MainPage);
        Assert.False(App.Instance.IsRestored);
        Assert.Equal("NeverAlone", _phone.Activity.Title);
        Assert.Equal(ScreenOrientation.Portrait, _phone.Activity.RequestedOrientation);
        // Expected value is 1080 / 2.625 = 411.428571..., compared to six decimal places.
        Assert.Equal(1080 / 2.625, App.Instance.DisplayScreenWidth, 6);
        Assert.Equal("Stand-in phone", App.Instance.Device.Name);
        Assert.IsType<StreamingVideoViewRenderer>(Platform.GetRenderer(Element<StreamingVideoView>()));
        Assert.IsType<CustomEditorRenderer>(Platform.GetRenderer(Element<ExtendedEditorControl>()));
    }

    [Fact]
    public void RecreateOpensHomePageWithTheSameInstanceId()
    {
        // Recreate returns the bundle the old activity saved. A missing key gives the null
        // default, which the NotNull check below catches.
        var id = _phone.Recreate().GetString("currentInstanceId", null);

        Assert.True(App.Instance.IsRestored);
        Assert.IsType<HomePage>(App.Instance.MainPage);
        Assert.NotNull(id);
        // The restored activity must save the same id again, so the id has to survive more than
        // one recreation, not just the first.
        Assert.Equal(id, _phone.Recreate().GetString("currentInstanceId", null));
    }

    [Fact]
    public void GpsFixReachesHomePage()
    {
        // Fix reads the numbers in the order latitude, longitude, altitude, bearing, speed,
        // accuracy. So 12 is the altitude, 90 is the bearing read back as Course, and 5 is the
        // accuracy read back as VerticalAccuracy.
        _phone.Command("gps 59.3293 18.0686 12 90 1.5 5");

        var position = GpsDeviceService.Current.Position;
        Assert.Equal(59.3293, position.Latitude);
        Assert.Equal(12, position.Altitude);
        Assert.Equal(90, position.Course);
        Assert.Equal(5, position.VerticalAccuracy);
        // The label shows only latitude and longitude, as given on the command line.
        Assert.Equal("Position: 59.3293, 18.0686", Element<Label>().Text);
    }

    [Fact]
    public void WithGpsOffAtStartNoUpdatesAreRequested()
    {
        // The activity is recreated while GPS is off. A fix sent after the provider comes back on
        // must still not arrive, because the new activity never asked for updates.
        _phone.Command("gps off");
        _phone.Recreate();
        _phone.Command("gps on");
        _phone.Command("gps 1 2");

        Assert.Null(GpsDeviceService.Current.Position);
    }

    [Fact]
    public void StopRemovesTheListener()
    {
        // After the watcher stops, a delivered fix must leave the position null.
        LocationServicesManager.Watcher.Stop();
        _phone.Command("gps 1 2");

        Assert.Null(GpsDeviceService.Current.Position);
    }

    [Fact]
    public void ConnectAsksForPermissionsAndShowsTheCamera()
    {
        _phone.Command("tap Connect");
        // Tapping Connect only raises the request, in camera-then-microphone order; the stream
        // stays disconnected until "allow" answers it.
        Assert.Equal(new[] { "android.permission.CAMERA", "android.permission.RECORD_AUDIO" }, _phone.Activity.PendingPermissions);
        Assert.Equal(StreamingVideoService.OpenTokStatus.Disconnected, Video.OpenTokConnectionStatus);

        _phone.Command("allow");

        Assert.Equal(StreamingVideoService.OpenTokStatus.Connected, Video.OpenTokConnectionStatus);
        Assert.StartsWith("Camera view (front camera, audio on)", Platform.GetRenderer(Element<StreamingVideoView>()).View.ToString());
    }

    [Fact]
    public void DeniedMicrophonePublishesNoAudio()
    {
        _phone.Command("tap Connect");
        // Answers follow the request order asserted above: the camera is granted and the
        // microphone is denied.
        _phone.Activity.AnswerPermissions(new[] { Permission.Granted, Permission.Denied });

        Assert.Contains("audio off", _phone.Screen());
    }

    [Theory]
    [InlineData(false, "back camera")]
    [InlineData(true, "front camera")]
    public void FrontCameraDefaultChoosesTheCamera(bool frontCameraDefault, string camera)
    {
        // The two cases expect the back camera for false and the front camera for true.
        App.Instance.AppSettings.FrontCameraDefault = frontCameraDefault;
        _phone.Command("tap Connect");
        _phone.Command("allow");

        Assert.Contains(camera, _phone.Screen());
    }

    [Fact]
    public void SwitchCameraTogglesAndDisconnectEnds()
    {
        // Disconnect is tapped before any connection exists; the rest of the test needs the app to
        // connect normally after it.
        _phone.Command("tap Disconnect");
        _phone.Command("tap Connect");
        _phone.Command("allow");

        _phone.Command("tap Switch camera");
        Assert.Contains("back camera", _phone.Screen());
        _phone.Command("tap Switch camera");
        Assert.Contains("front camera", _phone.Screen());

        _phone.Command("tap Disconnect");
        Assert.Equal(StreamingVideoService.OpenTokStatus.Disconnected, Video.OpenTokConnectionStatus);
        Assert.Contains("not publishing", _phone.Screen());
    }

    [Fact]
    public void APhoneWithOnlyAFrontCameraKeepsItOnConnectAndSwitch()
    {
        // Camera.Facings is static and seen by every test, so the finally block puts back the
        // two-camera list.
        Camera.Facings = new[] { CameraFacing.Front };
        try
        {
            App.Instance.AppSettings.FrontCameraDefault = false;
            _phone.Command("tap Connect");
            _phone.Command("allow");
            Assert.Contains("front camera", _phone.Screen());

            // The switch runs on another task with a 5-second limit. If it never returns, the test
            // fails instead of hanging the whole run.
            Assert.True(Task.Run(() => _phone.Command("tap Switch camera")).Wait(5000));
            Assert.Contains("front camera", _phone.Screen());
        }
        finally
        {
            Camera.Facings = new[] { CameraFacing.Back, CameraFacing.Front };
        }
    }

    [Fact]
    public void RendererCreatedAfterTheStreamShowsTheVideoAtOnce()
    {
        _phone.Command("tap Connect");
        _phone.Command("allow");

        // The renderer is created only after the stream has started, with no new Connect, and must
        // still show the camera view.
        var renderer = Platform.CreateRendererWithContext(new StreamingVideoView(), _phone.Activity);

        Assert.StartsWith("Camera view", renderer.View.ToString());
    }

    [Fact]
    public void EditorShowsItsPlaceholderAndRoundedBorder()
    {
        var editText = _phone.EditText;

        Assert.Equal("Write a note", editText.Hint);
        Assert.Equal(Color.Gray.ToAndroid(), editText.HintTextColor);
        Assert.Equal(5, editText.MaxLines);
        Assert.Equal("rounded border (radius 10, stroke 2 #FF000000)", editText.Background.ToString());

        _phone.Command("type hello");
        // Typing appends to the native EditText. The element's Text equal to "hello" shows that
        // the renderer copies native edits back to the Forms editor.
        Assert.Equal("hello", Element<ExtendedEditorControl>().Text);
    }

    [Fact]
    public void EditorPropertyChangesUpdateTheEditText()
    {
        var editor = Element<ExtendedEditorControl>();
        var editText = _phone.EditText;

        editor.Placeholder = "Say something";
        editor.PlaceholderColor = Color.Red;
        editor.HasRoundedCorner = false;
        Assert.Equal("Say something", editText.Hint);
        Assert.Equal(Color.Red.ToAndroid(), editText.HintTextColor);
        // With HasRoundedCorner false the rounded drawable is replaced by the default background.
        Assert.Equal("platform default", editText.Background.ToString());

        editor.HasRoundedCorner = true;
        // Setting the property back to true must build a GradientDrawable again, not keep the
        // default.
        Assert.IsType<GradientDrawable>(editText.Background);
    }
}
