// Stand-in for Xamarin.Forms.Platform.Android (Xamarin.Forms' Android platform): Forms.Init,
// FormsAppCompatActivity, the renderer bases and ExportRenderer. The native views are the
// stand-in Android views of this folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type element, Type renderer)
        {
            Element = element;
            Renderer = renderer;
        }

        public Type Element { get; }
        public Type Renderer { get; }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                    Registrar.Registered.Register(export.Element, export.Renderer);
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>The console host has one thread, which is the main thread.</summary>
        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Runs the action at once on the calling thread, whereas Xamarin.Forms on Android
            /// posts it to the main looper to run later.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new TimerTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Gives 14 whatever size is asked for, whereas Xamarin.Forms gives a different size
            /// for each NamedSize.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                await new HttpClient().GetStreamAsync(uri);
            /// <summary>
            /// Throws in this stub, whereas Xamarin.Forms returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Only logs the URI, whereas Xamarin.Forms on Android starts an activity to open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Android.Util.Log.Debug("Forms", "open " + uri);
            public void QuitApplication() { }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                // The callback runs on a thread-pool thread at each interval, whereas
                // Xamarin.Forms runs it on the main thread.
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }
        }

        class TimerTicker : Ticker
        {
            Timer _timer;
            protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 16, 16);
            protected override void DisableTimer() => _timer?.Dispose();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((byte)(255 * color.R), (byte)(255 * color.G), (byte)(255 * color.B), (byte)(255 * color.A));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached(
            "Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            (IVisualElementRenderer)element.GetValue(RendererProperty);

        /// <summary>Creates the registered renderer of an element, if it has one.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            // An element with no registered renderer gives null in this stub, whereas
            // Xamarin.Forms falls back to a default renderer.
            if (type == null)
                return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            element.SetValue(RendererProperty, renderer);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) { Context = context; }

        public Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        public AView View => Control;
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    /// <summary>Draws an Editor as an EditText and keeps their texts in step.</summary>
    public class EditorRenderer : ViewRenderer<Editor, EditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var editText = new EditText(Context);
                    editText.TextChanged += (sender, args) => Element.Text = editText.Text;
                    SetNativeControl(editText);
                }
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Editor.TextProperty.PropertyName)
                Control.Text = Element.Text;
            base.OnElementPropertyChanged(sender, e);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;

        /// <summary>Starts the application and creates a renderer for each element of its page that has one.</summary>
        protected void LoadApplication(Application application)
        {
            _application = application;
            application.SendStart();
            CreateRenderers(application.MainPage);
            application.MainPage.SendAppearing();
        }

        void CreateRenderers(Element element)
        {
            if (element is VisualElement visual)
                Platform.CreateRendererWithContext(visual, this);
            foreach (var child in ((IElementController)element).LogicalChildren)
                CreateRenderers(child);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _application?.SendResume();
        }

        protected override void OnPause()
        {
            _application?.SendSleep();
            base.OnPause();
        }
    }
}
