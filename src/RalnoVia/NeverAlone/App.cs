/*
 * Builds the Xamarin.Forms application. The constructor publishes itself as a static instance,
 * reads the embedded settings.json into key, settings and session values, and only then
 * instantiates the requested page. Because Instance and the settings are set first, a page's
 * constructor can already read them through App.Instance.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using RalnoVia.NeverAlone.Devices;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace RalnoVia.NeverAlone
{
    public class App : Application
    {
        public static App Instance { get; private set; }

        /// <summary>
        /// A fresh start opens HomePage.
        /// </summary>
        public App() : this(typeof(HomePage), false)
        {
        }

        /// <summary>
        /// Opens a page of the given type; restored tells that the activity was recreated.
        /// </summary>
        public App(Type pageType, bool restored)
        {
            // Each construction replaces the static instance, so the last App built is the one
            // App.Instance returns.
            Instance = this;
            IsRestored = restored;
            LoadSettings();
            // The type must derive from Page and have a public parameterless constructor;
            // otherwise Activator or the cast throws.
            MainPage = (Page)Activator.CreateInstance(pageType);
        }

        public bool IsRestored { get; private set; }
        public double DisplayScreenWidth { get; set; }
        public double DisplayScreenHeight { get; set; }
        public double DisplayScaleFactor { get; set; }
        public StreamingVideoService OpenTokStreamingVideo { get; set; }
        public OpenTokKey OpenTokKey { get; private set; }
        public AppSettings AppSettings { get; private set; }

        /// <summary>
        /// The device that MainActivity registers with the resolver.
        /// </summary>
        public IDevice Device => Resolver.Resolve<IDevice>();

        /// <summary>
        /// Reads settings.json, which is embedded in the app.
        /// </summary>
        void LoadSettings()
        {
            JObject settings;
            // A missing resource yields a null stream, which makes the StreamReader constructor
            // throw.
            using (var reader = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("settings.json")))
                settings = JObject.Parse(reader.ReadToEnd());
            OpenTokKey = settings["OpenTokKey"].ToObject<OpenTokKey>();
            AppSettings = settings["AppSettings"].ToObject<AppSettings>();
            // These static values are overwritten on every App construction rather than kept per
            // instance.
            AppOpenTok.SessionId = (string)settings["AppOpenTok"]["SessionId"];
            AppOpenTok.Token = (string)settings["AppOpenTok"]["Token"];
        }
    }

    public class OpenTokKey
    {
        public string Key { get; set; }
    }

    public class AppSettings
    {
        public bool FrontCameraDefault { get; set; }
    }

    public static class AppOpenTok
    {
        public static string SessionId { get; internal set; }
        public static string Token { get; internal set; }
    }
}
