// Stand-in for Vuforia's CameraDevice: the AR camera's init/start state and focus mode, with no camera behind it.
namespace Vuforia
{
    public class CameraDevice
    {
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_CONTINUOUSAUTO }

        static CameraDevice instance = new CameraDevice();
        public static CameraDevice Instance { get { return instance; } }

        bool initialized, active;
        FocusMode focusMode = FocusMode.FOCUS_MODE_NORMAL;

        CameraDevice() { }

        public bool Init(CameraDirection cameraDirection)
        {
            initialized = true;
            return true;
        }

        public bool Deinit()
        {
            bool was = initialized;
            initialized = active = false;
            return was;
        }

        // Starts only an initialized camera.
        public bool Start()
        {
            active = initialized;
            return active;
        }

        public bool Stop()
        {
            bool was = active;
            active = false;
            return was;
        }

        public bool IsActive() { return active; }

        public bool SetFocusMode(FocusMode mode)
        {
            focusMode = mode;
            return true;
        }

        public FocusMode GetFocusMode() { return focusMode; }

        // A new camera: not initialized, not active, normal focus.
        internal static void Reset() { instance = new CameraDevice(); }
    }
}
