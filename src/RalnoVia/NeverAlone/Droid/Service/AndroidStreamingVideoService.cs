using System;
using RalnoVia.NeverAlone.Controls;
using Com.Opentok.Android;
using Android.App;
using Android.Views;
using Android.Hardware;
using static Android.Hardware.Camera;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace RalnoVia.NeverAlone.Droid.Service
{
    public class AndroidStreamingVideoService : RalnoVia.NeverAlone.Devices.StreamingVideoService
    {
        // Native Android Code 
        private Session _session;
        private Publisher _mPublisher;
        private View _streamVideo;

        public AndroidStreamingVideoService() : base()
        {
        }

        /// <summary>
        /// Status is set to Connecting before Connect, so _session_Connected can tell whether a
        /// disconnect came in meanwhile.
        /// </summary>
        public override void ConnectToSession()
        {
            // Set the status to connecting
            OpenTokConnectionStatus = OpenTokStatus.Connecting;

            // Connect to service
            _session = new Session(Application.Context, App.Instance.OpenTokKey.Key, AppOpenTok.SessionId);
            _session.Connected += _session_Connected;
            _session.Disconnected += _session_Disconnected;
            _session.Connect(AppOpenTok.Token);
        }

        public override void DisconnectToSession()
        {
            // Nothing to end before the first connect.
            if (_session == null)
                return;

            OpenTokConnectionStatus = OpenTokStatus.Disconnecting;
            _session.Disconnect();
            // Without a view, a renderer created afterwards shows the placeholder and waits for
            // the next stream.
            _streamVideo = null;
            base.DisconnectToSession();
        }

        private void _session_Connected(object sender, Session.ConnectedEventArgs e)
        {
            // If you are not in the state of connecting return. 
            // Have to do this in the case a user taps connect and disconnect too rapidly
            if (OpenTokConnectionStatus != OpenTokStatus.Connecting)
            {
                return;
            }

            OpenTokConnectionStatus = OpenTokStatus.Connected;
            // Captures at medium resolution and 15 frames per second, labelled with the device
            // name.
            _mPublisher = new Publisher(Application.Context, App.Instance.Device.Name, Publisher.CameraCaptureResolution.Medium, Publisher.CameraCaptureFrameRate.Fps15);

            // Audio is published only if microphonePermission is set when the session connects.
            if(microphonePermission)
            {
                _mPublisher.PublishAudio = true;
            }
            else
            {
                _mPublisher.PublishAudio = false;
            }

            _mPublisher.PublishVideo = true;
            _mPublisher.Name = App.Instance.Device.Name;

            // The camera is chosen before Publish, so the stream starts on the preferred camera.
            SelectCamera();

            _mPublisher.CameraChanged += MPublisher_CameraChanged;
            _mPublisher.StreamCreated += _mPublisher_StreamCreated;

            _session.Publish(_mPublisher);
        }

        private void _mPublisher_StreamCreated(object sender, Publisher.StreamCreatedEventArgs e)
        {
            // The view is taken only once the stream exists; the handler then lets the renderer
            // swap it in.
            _streamVideo = _mPublisher.View;

            if (PublisherReadyHandler != null)
                PublisherReadyHandler();
        }

        /// <summary>
        /// Records the facing opposite the current camera, then cycles until a camera with that
        /// facing is active; a device may list several cameras per facing, so one cycle may not be
        /// enough. A device without that facing comes back to its camera after one cycle per camera.
        /// </summary>
        public override void ChangeCamera()
        {
            // Toggle between front and back camera
            if (_mPublisher != null)
            {
                CameraFacing wantedFacing;
                CameraInfo info = new CameraInfo();

                GetCameraInfo(_mPublisher.CameraId, info);
                if (info.Facing == CameraFacing.Back)
                {
                    wantedFacing = CameraFacing.Front;
                }
                else
                {
                    wantedFacing = CameraFacing.Back;
                }

                int cycled = 0;
                do
                {
                    _mPublisher.CycleCamera();
                    GetCameraInfo(_mPublisher.CameraId, info);
                    cycled++;
                } while (info.Facing != wantedFacing && cycled < NumberOfCameras);
            }
        }

        /// <summary>
        /// When front is the default, whatever camera is current is kept; otherwise cycles and
        /// checks again until a back camera is active, or every camera has been tried.
        /// </summary>
        private void SelectCamera(int cycled = 0)
        {
            CameraInfo info = new CameraInfo();
            GetCameraInfo(_mPublisher.CameraId, info);

            // Keep the current camera if the front camera is the choice
            if (App.Instance.AppSettings.FrontCameraDefault == true)
            {
                return;
            }
            // If we are already on the correct camera, return. 
            else if (info.Facing == CameraFacing.Back)
            {
                return;
            }
            // Every camera has been tried and none faces back: keep the one started on.
            else if (cycled >= NumberOfCameras)
            {
                return;
            }

            // Otherwise swap to the correct camera. 
            _mPublisher.CycleCamera();
            SelectCamera(cycled + 1);
        }

        private void MPublisher_CameraChanged(object sender, Publisher.CameraChangedEventArgs e)
        {
            
        }

        private void _session_Disconnected(object sender, Session.DisconnectedEventArgs e)
        {
            // A session left behind by a reconnect must not mark the new one disconnected.
            if (sender != _session)
                return;
            OpenTokConnectionStatus = OpenTokStatus.Disconnected;
        }

        internal Action PublisherReadyHandler { get; set; }

        internal View StreamView
        {
            get { return _streamVideo; }
        }
    }
}
