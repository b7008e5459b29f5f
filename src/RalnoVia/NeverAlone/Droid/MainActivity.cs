/*
 * Starts the Xamarin.Forms app on Android. It registers the XLabs device, display and network
 * services once per process, then picks an App constructor based on whether an instance id
 * survived in the saved-state bundle. The id is created on the first OnCreate, written in
 * OnSaveInstanceState, and read back in OnCreate and OnRestoreInstanceState, so a re-created
 * activity builds App with HomePage. Screen metrics, the streaming video service and GPS
 * monitoring are set before LoadApplication. The other lifecycle overrides only log and delegate,
 * and permission results go to Plugin.Permissions.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Renriro.Renderers.Droid;
using XLabs.Ioc;
using Android.Graphics;
using XLabs.Platform.Device;

namespace RalnoVia.NeverAlone.Droid
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled here, so rotation does not
    /// re-create the activity, and OnCreate also locks it to portrait.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Theme = "@style/MyTheme")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Empty on a fresh start. A non-blank value after OnCreate reads the bundle means the
        /// activity is being re-created from saved state.
        /// </summary>
        string _currentInstanceId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forms must be initialised before the SVG renderer is set up and before
            // LoadApplication runs.
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            SvgImageRenderer.Init();
            RequestedOrientation = ScreenOrientation.Portrait;

            // The resolver is static and outlives the activity, so this guard stops a second
            // SetResolver call when the activity is re-created in the same process.
            if (!Resolver.IsSet)
            {
                var resolverContainer = new SimpleContainer();
                // The registrations are lambdas, so they resolve lazily, and the display and
                // network come from the resolved device.
                resolverContainer.Register<IDevice>(t => XLabs.Platform.Device.AndroidDevice.CurrentDevice);
                resolverContainer.Register<IDisplay>(t => t.Resolve<IDevice>().Display);
                resolverContainer.Register<XLabs.Platform.Services.INetwork>(t => t.Resolve<IDevice>().Network);
                XLabs.Ioc.Resolver.SetResolver(resolverContainer.GetResolver());
            }

            App formApp;

            if (savedInstanceState != null)
            {
                // check if we've started before
                _currentInstanceId = savedInstanceState.GetString("currentInstanceId", null);
            }

            // This branch covers a first launch and a bundle that held no id. Both get a new GUID
            // and the default App constructor.
            if (string.IsNullOrWhiteSpace(_currentInstanceId))
            {
                // this is the first startup (or something caused the Android OS to kill our app before backgrounding, unlikely)
                _currentInstanceId = System.Guid.NewGuid().ToString();
                formApp = new App();
            }
            else
            {
                // The id came back from saved state, so the app is rebuilt around HomePage instead
                // of starting from scratch.
                formApp = new App(typeof(HomePage), true);
            }

           
            // Pixels are divided by density to get density-independent units. For example, 1080 px
            // wide at density 3.0 gives 360.
            formApp.DisplayScreenWidth = (double)Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            formApp.DisplayScreenHeight = (double)Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;
            formApp.DisplayScaleFactor = Resources.DisplayMetrics.Density;
            formApp.OpenTokStreamingVideo = new Service.AndroidStreamingVideoService();
            // The Android GPS service is initialised before StartMonitoring is called on the
            // shared Current instance.
            AndroidGpsDeviceService.Initialize();
            Devices.GpsDeviceService.Current.StartMonitoring();

            // Every property set above must already be on formApp when it is handed to Forms here.
            LoadApplication(formApp);
        }

        protected override void OnStop()
        {
            // The OnStop, OnPause, OnResume and OnRestart overrides only write a debug log and
            // then call the base method.
            Android.Util.Log.Debug(this.GetType().FullName, "Android - OnStop");
            base.OnStop();
        }

        protected override void OnPause()
        {
            Android.Util.Log.Debug(this.GetType().FullName, "Android - OnPause");
            base.OnPause();
        }

        protected override void OnResume()
        {
            Android.Util.Log.Debug(this.GetType().FullName, "Android - OnResume");
            base.OnResume();
        }

        protected override void OnRestart()
        {
            Android.Util.Log.Debug(this.GetType().FullName, "Android - OnRestart");
            base.OnRestart();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            // Android calls this only when a bundle exists, so the argument is non-null here. It
            // re-reads the same key that OnCreate already read.
            _currentInstanceId = savedInstanceState.GetString("currentInstanceId", null);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The id is stored under the key that OnCreate and OnRestoreInstanceState read. This
            // lets a re-created activity tell it is not a first launch.
            outState.PutString("currentInstanceId", _currentInstanceId);

            base.OnSaveInstanceState(outState);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Results are forwarded so Plugin.Permissions can complete its pending permission
            // requests.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

}
