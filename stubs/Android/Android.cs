// Stand-in for Mono.Android (the Android API as Xamarin.Android binds it): the subset that the
// NeverAlone app calls. The Android system's part (launching activities, the permission dialog)
// is played by the host in stubs/AndroidHost through the Perform* and Answer* members.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty in this stub, whereas the real Java.Lang.Object.Dispose releases the handle to its
        /// Java peer.
        /// </summary>
        public virtual void Dispose() { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids of library projects need no update here: there are none.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// This stub writes to the console and returns nothing, whereas the real Log.Debug writes
        /// to logcat and returns an int.
        /// </summary>
        public static void Debug(string tag, string msg) => Console.WriteLine($"D/{tag}: {msg}");
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These sizes are fixed in this stub whatever the screen, whereas real DisplayMetrics
        /// report the device's display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => _strings[key] = value;
        public string GetString(string key, string defaultValue) =>
            _strings.TryGetValue(key, out var value) && value != null ? value : defaultValue;
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>Resolves "@string/name" from the app's Resources/values/strings.xml.</summary>
        public static string Resolve(string reference)
        {
            const string prefix = "@string/";
            // This stub reads strings.xml from the output folder on every call, and First throws
            // InvalidOperationException for an unknown name; real Android looks strings up in its
            // compiled resources.
            if (reference == null || !reference.StartsWith(prefix))
                return reference;
            var strings = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml"));
            return strings.Root.Elements("string").First(s => (string)s.Attribute("name") == reference.Substring(prefix.Length)).Value;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Theme { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public string Title => Android.Content.Res.Resources.Resolve(GetType().GetCustomAttribute<ActivityAttribute>()?.Label);

        /// <summary>The permission dialog the system shows for this activity, if any.</summary>
        public string[] PendingPermissions { get; private set; }
        int _pendingRequestCode;

        /// <summary>
        /// The lifecycle methods are empty here and nothing checks that overrides call base; on
        /// Android the base methods do work, and skipping them throws SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            _pendingRequestCode = requestCode;
            PendingPermissions = permissions;
        }

        /// <summary>The user answers the permission dialog: every permission asked for at once.</summary>
        public void AnswerPermissions(bool granted) =>
            AnswerPermissions(PendingPermissions.Select(_ => granted ? Permission.Granted : Permission.Denied).ToArray());

        public void AnswerPermissions(Permission[] grantResults)
        {
            var permissions = PendingPermissions;
            PendingPermissions = null;
            OnRequestPermissionsResult(_pendingRequestCode, permissions, grantResults);
        }

        // What the system calls to move the activity through its lifecycle. Like the real
        // Plugin.CurrentActivity, which follows the lifecycle, the plug-in learns the activity here.
        public void PerformCreate(Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            OnCreate(savedInstanceState);
        }

        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();
        public void PerformRestoreInstanceState(Bundle savedInstanceState) => OnRestoreInstanceState(savedInstanceState);

        public void PerformResume()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            OnResume();
        }

        public void PerformPause() => OnPause();
        public void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);
        public void PerformStop() => OnStop();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public override string ToString() => "platform default";
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
        public override string ToString() => Color.ToString();
    }

    public class GradientDrawable : Drawable
    {
        float _radius;
        int _strokeWidth;
        Color _strokeColor;

        public void SetCornerRadius(float radius) => _radius = radius;

        public void SetStroke(int width, Color color)
        {
            _strokeWidth = width;
            _strokeColor = color;
        }

        public override string ToString() => $"rounded border (radius {_radius}, stroke {_strokeWidth} {_strokeColor})";
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Drawable Background { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public override string ToString() => $"View (background {Background})";
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        string _text = "";

        public EditText(Context context) : base(context) { Background = new Drawable(); }

        public event EventHandler TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                // This stub raises TextChanged only when the text really changes, whereas
                // Android's setText notifies text watchers even when the new text is equal to the
                // old.
                if (_text == (value ?? "")) return;
                _text = value ?? "";
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Hint { get; set; }
        public Color HintTextColor { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetHintTextColor(Color color) => HintTextColor = color;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public override string ToString() =>
            $"EditText text=\"{Text}\" hint=\"{Hint}\" hintColor={HintTextColor} maxLines={MaxLines} background={Background}";
    }
}
