/*
 * Turns an object about its local up axis at 50 degrees per second while isRot is set, until its y
 * angle reaches angle. "right" turns toward increasing y and "left" toward decreasing y. On
 * arrival, or when OnRotOver forces an end, it snaps to angle, stops the parent's AudioSource if
 * it is playing, and hides a child named BubblesUp. OnRotStart only raises the flag; Update does
 * the turning.
 */
using UnityEngine;

public class SeftRotation : MonoBehaviour {

    /// <summary>
    /// Degrees per second. Because one frame turns deltaTime * speed degrees, the same value also
    /// sets the per-frame stop tolerance.
    /// </summary>
    private float speed = 50f;
    public bool isRot = false;
    /// <summary>
    /// Target local y in degrees. It is compared with localEulerAngles.y, which Unity reports in
    /// the range 0..360.
    /// </summary>
    public float angle;
    /// <summary>
    /// Only "right" and "left" cause a turn. With any other value, isRot stays true and the object
    /// does not move.
    /// </summary>
    public string direction;




	// Update is called once per frame
	void Update () {
        if (isRot)
        {
            if (direction == "right")
            {
                transform.Rotate(Vector3.up * Time.deltaTime * speed);
                // Stops once y is within this frame's step short of the target, wrapped round 0/360, so
                // a slow frame that turns more than a degree still stops. At 50 fps with angle 180,
                // turning stops once y is in [179, 180]; with angle 0, in [359, 360].
                if ((angle - transform.localEulerAngles.y + 360) % 360 <= Time.deltaTime * speed)
                {
                    isRot = false;
                    // Snaps exactly onto the target, removing any overshoot left from the final
                    // step.
                    transform.localEulerAngles = new Vector3(0, angle, 0);
                    // Needs a parent transform; if the parent has an AudioSource that is playing,
                    // it is stopped when the turn ends.
                    if (transform.parent.GetComponent<AudioSource>() != null)
                    {
                        if (transform.parent.GetComponent<AudioSource>().isPlaying)
                        {
                            transform.parent.GetComponent<AudioSource>().Stop();
                        }
                    }
                    if (transform.Find("BubblesUp") != null)
                    {
                        if (transform.Find("BubblesUp").gameObject.activeSelf)
                        {
                            transform.Find("BubblesUp").gameObject.SetActive(false);
                        }
                    }
                }
            }
            else if(direction == "left"){
                transform.Rotate(Vector3.up * Time.deltaTime * -speed);
                // Turning left counts down, so the stop window is one frame's step above the target.
                if ((transform.localEulerAngles.y - angle + 360) % 360 <= Time.deltaTime * speed)
                {
                    isRot = false;
                    transform.localEulerAngles = new Vector3(0, angle, 0);
                    if (transform.parent.GetComponent<AudioSource>() != null)
                    {
                        if (transform.parent.GetComponent<AudioSource>().isPlaying)
                        {
                            transform.parent.GetComponent<AudioSource>().Stop();
                        }
                    }
                    if (transform.Find("BubblesUp") != null)
                    {
                        if (transform.Find("BubblesUp").gameObject.activeSelf)
                        {
                            transform.Find("BubblesUp").gameObject.SetActive(false);
                        }
                    }
                }
            }
            Debug.Log(transform.localEulerAngles.y);
        }

	}

    public void OnRotStart()
    {
        isRot = true;
    }

    /// <summary>
    /// Ends a running turn early with the same end steps as arrival. If no turn is running it does
    /// nothing, so repeated calls are harmless.
    /// </summary>
    public void OnRotOver()
    {
        if (isRot)
        {
            isRot = false;
            transform.localEulerAngles = new Vector3(0, angle, 0);
            if (transform.parent.GetComponent<AudioSource>() != null)
            {
                if (transform.parent.GetComponent<AudioSource>().isPlaying)
                {
                    transform.parent.GetComponent<AudioSource>().Stop();
                }
            }
            if (transform.Find("BubblesUp") != null)
            {
                if (transform.Find("BubblesUp").gameObject.activeSelf)
                {
                    transform.Find("BubblesUp").gameObject.SetActive(false);
                }
            }
        }
    }
}
