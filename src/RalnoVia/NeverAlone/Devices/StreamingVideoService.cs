using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace RalnoVia.NeverAlone.Devices
{
    /// <summary>
    /// Live video through OpenTok; the platform service does the connecting.
    /// </summary>
    public class StreamingVideoService
    {
        public enum OpenTokStatus
        {
            Disconnected,
            Connecting,
            Connected,
            Disconnecting
        }

        protected bool microphonePermission;

        public OpenTokStatus OpenTokConnectionStatus { get; protected set; }

        /// <summary>
        /// Asks for the camera and the microphone, then connects; audio goes out only if the
        /// microphone was allowed.
        /// </summary>
        public async Task Connect()
        {
            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Microphone);
            microphonePermission = results[Permission.Microphone] == PermissionStatus.Granted;
            ConnectToSession();
        }

        public virtual void ConnectToSession()
        {
        }

        public virtual void DisconnectToSession()
        {
        }

        public virtual void ChangeCamera()
        {
        }
    }
}
