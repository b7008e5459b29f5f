// Stand-in for the OpenTok Android SDK (a video service that can't be had): a session connects
// when it has an API key, a session id and a token, and a publisher films with the phone's
// cameras. Nothing is sent anywhere.
using System;
using Android.Content;
using Android.Hardware;

namespace Com.Opentok.Android
{
    public class Session
    {
        readonly string _apiKey;
        readonly string _sessionId;
        Publisher _publisher;

        public Session(Context context, string apiKey, string sessionId)
        {
            _apiKey = apiKey;
            _sessionId = sessionId;
        }

        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public bool IsConnected { get; private set; }

        public void Connect(string token)
        {
            if (string.IsNullOrEmpty(_apiKey) || string.IsNullOrEmpty(_sessionId) || string.IsNullOrEmpty(token))
            {
                // A refusal is only logged here, whereas the SDK reports connection failures
                // through its error callback.
                global::Android.Util.Log.Debug("OpenTok", "Connect refused: API key, session id and token are needed");
                return;
            }
            IsConnected = true;
            // Connected is raised at once, inside Connect, whereas the OpenTok SDK connects over
            // the network and reports back later.
            Connected?.Invoke(this, new ConnectedEventArgs());
        }

        public void Disconnect()
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            if (_publisher != null)
                _publisher.IsPublishing = false;
            Disconnected?.Invoke(this, new DisconnectedEventArgs());
        }

        public void Publish(Publisher publisher)
        {
            if (!IsConnected)
                return;
            _publisher = publisher;
            publisher.IsPublishing = true;
            publisher.OnStreamCreated();
        }

        public class ConnectedEventArgs : EventArgs { }

        public class DisconnectedEventArgs : EventArgs { }
    }

    public class Publisher
    {
        public enum CameraCaptureResolution { Low, Medium, High }

        public enum CameraCaptureFrameRate { Fps1, Fps7, Fps15, Fps30 }

        /// <summary>
        /// This stub ignores resolution and frameRate, whereas the SDK captures video with them.
        /// </summary>
        public Publisher(Context context, string name, CameraCaptureResolution resolution, CameraCaptureFrameRate frameRate)
        {
            Name = name;
            View = new CameraView(context, this);
        }

        public event EventHandler<CameraChangedEventArgs> CameraChanged;
        public event EventHandler<StreamCreatedEventArgs> StreamCreated;

        public string Name { get; set; }
        public bool PublishAudio { get; set; } = true;
        public bool PublishVideo { get; set; } = true;
        public bool IsPublishing { get; internal set; }

        /// <summary>A new publisher starts on the front camera, or on the first if there is none.</summary>
        public int CameraId { get; private set; } = Math.Max(0, Array.IndexOf(Camera.Facings, CameraFacing.Front));

        public global::Android.Views.View View { get; }

        public void CycleCamera()
        {
            CameraId = (CameraId + 1) % Camera.NumberOfCameras;
            CameraChanged?.Invoke(this, new CameraChangedEventArgs(CameraId));
        }

        internal void OnStreamCreated() => StreamCreated?.Invoke(this, new StreamCreatedEventArgs());

        public class CameraChangedEventArgs : EventArgs
        {
            public CameraChangedEventArgs(int newCameraId) { NewCameraId = newCameraId; }
            public int NewCameraId { get; }
        }

        public class StreamCreatedEventArgs : EventArgs { }

        class CameraView : global::Android.Views.View
        {
            readonly Publisher _publisher;

            public CameraView(Context context, Publisher publisher) : base(context) { _publisher = publisher; }

            public override string ToString()
            {
                if (!_publisher.IsPublishing)
                    return "Camera view (not publishing)";
                var info = new Camera.CameraInfo();
                Camera.GetCameraInfo(_publisher.CameraId, info);
                return $"Camera view ({info.Facing.ToString().ToLower()} camera, audio {(_publisher.PublishAudio ? "on" : "off")}) of {_publisher.Name}";
            }
        }
    }
}
