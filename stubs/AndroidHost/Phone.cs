// Stand-in for the Android phone that runs NeverAlone: launches MainActivity as Android does,
// prints the screen as text and takes the user's commands on standard input.
using System;
using System.Globalization;
using System.Linq;
using Android.Locations;
using Android.OS;
using RalnoVia.NeverAlone.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Phone
    {
        public MainActivity Activity { get; private set; }

        public static void Main()
        {
            var phone = new Phone();
            phone.Launch(null);
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    phone.Command(line.Trim());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("E/AndroidRuntime: " + ex.GetBaseException().Message);
                }
                Console.WriteLine(phone.Screen());
            }
        }

        /// <summary>Starts MainActivity as Android does, with the state it saved before if any.</summary>
        public void Launch(Bundle savedInstanceState)
        {
            Activity = new MainActivity();
            Activity.PerformCreate(savedInstanceState);
            Activity.PerformStart();
            if (savedInstanceState != null)
                Activity.PerformRestoreInstanceState(savedInstanceState);
            Activity.PerformResume();
        }

        /// <summary>Android destroys the activity and creates a new one with the saved state.</summary>
        public Bundle Recreate()
        {
            var saved = new Bundle();
            Activity.PerformPause();
            Activity.PerformSaveInstanceState(saved);
            // Android also destroys the old activity after stopping it; here the old activity gets
            // no destroy call and is simply replaced by the new one.
            Activity.PerformStop();
            Launch(saved);
            return saved;
        }

        public void Command(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1] : "";
            var locations = LocationManager.FromContext(Android.App.Application.Context);
            switch (words[0])
            {
                case "screen": break;
                case "tap": Page.Descendants().OfType<Button>().First(b => b.Text == rest).SendClicked(); break;
                case "type": EditText.Text += rest; break;
                case "gps" when rest == "on" || rest == "off":
                    locations.SetProviderEnabled(LocationManager.GpsProvider, rest == "on");
                    break;
                case "gps": locations.Deliver(Fix(rest)); break;
                case "allow": Activity.AnswerPermissions(true); break;
                case "deny": Activity.AnswerPermissions(false); break;
                case "recreate": Recreate(); break;
                // Android also has the activity save its instance state on its way to the
                // background; this stub only pauses and stops it, so nothing is saved.
                case "background": Activity.PerformPause(); Activity.PerformStop(); break;
                case "foreground": Activity.PerformRestart(); Activity.PerformStart(); Activity.PerformResume(); break;
                default: Console.WriteLine("commands: screen, tap TEXT, type TEXT, gps LAT LON [ALT BEARING SPEED ACCURACY], gps off, gps on, allow, deny, recreate, background, foreground, quit"); break;
            }
        }

        static Location Fix(string values)
        {
            var v = values.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            double At(int i) => i < v.Length ? v[i] : 0;
            return new Location(LocationManager.GpsProvider)
            {
                Latitude = v[0], Longitude = v[1], Altitude = At(2),
                Bearing = (float)At(3), Speed = (float)At(4), Accuracy = (float)At(5),
            };
        }

        public Page Page => Xamarin.Forms.Application.Current.MainPage;

        public Android.Widget.EditText EditText =>
            Page.Descendants().OfType<Editor>().Select(e => Platform.GetRenderer(e).View).OfType<Android.Widget.EditText>().First();

        public string Screen()
        {
            var lines = new System.Collections.Generic.List<string> { $"=== {Activity.Title} ===" };
            foreach (var element in Page.Descendants().OfType<VisualElement>())
            {
                var renderer = Platform.GetRenderer(element);
                if (renderer != null)
                    lines.Add($"{element.GetType().Name}: {renderer.View}");
                else if (element is Label label)
                    lines.Add(label.Text);
                else if (element is Button button)
                    lines.Add($"[{button.Text}]");
            }
            if (Activity.PendingPermissions != null)
                lines.Add($"Allow {Activity.Title} to use {string.Join(", ", Activity.PendingPermissions)}? (allow / deny)");
            return string.Join(Environment.NewLine, lines);
        }
    }

    public static class ElementExtensions
    {
        public static System.Collections.Generic.IEnumerable<Element> Descendants(this Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in child.Descendants())
                    yield return descendant;
            }
        }
    }
}
