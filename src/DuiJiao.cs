/*
 * Sets the Vuforia camera to continuous autofocus at start, and again whenever a first finger
 * touches the screen.
 */
using UnityEngine;
using Vuforia;


public class DuiJiao : MonoBehaviour
{
        void Start()
        {
            CameraDevice.Instance.SetFocusMode(
                CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        }

        void Update()
        {
            SetCameraFocusModeToAuto();
        }

        private void SetCameraFocusModeToAuto()
        {
            // Checked every frame. Only the Began phase of the first touch triggers it, so a held
            // finger does not reapply the mode.
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    CameraDevice.Instance.SetFocusMode(
                        CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
                }
            }
        }
}
