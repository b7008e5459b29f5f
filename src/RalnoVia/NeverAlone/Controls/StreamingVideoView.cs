using Xamarin.Forms;

namespace RalnoVia.NeverAlone.Controls
{
    /// <summary>
    /// Where the platform shows the published video.
    /// </summary>
    public class StreamingVideoView : View
    {
    }
}
