/*
 * Measures how far m_Camera has turned about each axis since this component was enabled. It keeps
 * the limited results in m_RotationX, m_RotationY and m_RotationZ. Awake records this object's
 * world forward, up and right directions, and OnEnable records the camera's Euler angles as the
 * zero point. Every 0.02 seconds Update compares this object's current axes with the recorded ones
 * to choose the sign of each angle, then derives the angle from the camera's Euler angles.
 * OnDrawGizmos draws the recorded axes in blue and the current right axis in green.
 */
using UnityEngine;

public class MesgStr : MonoBehaviour {

	public Transform m_Camera;
	public float m_RotationX;
	public float m_RotationY;
	public float m_RotationZ;
	/// <summary>
	/// Only the X and Z angles use these limits; the Y angle is clamped to a fixed -180 to 180.
	/// </summary>
	public float xMax = 180f;
	public float xMix = -180f;
	public float zMax = 180f;
	public float zMix = -180f;
	float m_t;
	private Vector3 m_initRotation;
	private Vector3 initDriection;
	private Vector3 initYDriection;
	private Vector3 initXDriection;
	private int lenght = 5;

	void Awake()
	{
		initDriection = transform.TransformDirection(Vector3.forward);
		initYDriection = transform.TransformDirection(Vector3.up);
		initXDriection = transform.TransformDirection(Vector3.right);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(this.transform.localPosition, this.initDriection * lenght);

		Gizmos.color = Color.blue;
		Gizmos.DrawRay(this.transform.localPosition, this.initXDriection * lenght);

		Gizmos.color = Color.blue;
		Gizmos.DrawRay(this.transform.localPosition, this.initYDriection * lenght);

		Gizmos.color = Color.green;
		Gizmos.DrawRay(this.transform.localPosition, this.transform.right* lenght);
	}

	void OnEnable()
	{
		// The baseline is the camera's angles at this moment, so all three outputs start at zero.
		m_initRotation = m_Camera.eulerAngles;
		m_RotationX = m_Camera.eulerAngles.x-m_initRotation.x;
		m_RotationY = m_Camera.eulerAngles.y-m_initRotation.y;
		m_RotationZ = m_Camera.eulerAngles.z-m_initRotation.z;
	}

	// Update is called once per frame
	void Update ()
	{

		Debug.Log (this.m_Camera.eulerAngles+"---"+ this.m_Camera.rotation.eulerAngles);
			m_t += Time.deltaTime;
			//获取数据间隔
			if (m_t >= 0.02f) {
				//计数器清零
				m_t = 0;
				// The sign of this cross product's component tells which way this object has
				// turned from its recorded direction; zero, meaning no turn, takes the positive
				// branch.
				if (Vector3.Cross (transform.forward, initDriection).y <= 0) {
					//没有旋转 或顺时针上方 旋转
					m_RotationY = m_Camera.eulerAngles.y - m_initRotation.y;
					// A turn past 360 is unwrapped too: start 350, camera 10 gives 10-350+360 = 20.
					if (m_RotationY < -180f) {
						m_RotationY += 360f;
					}
					//限制幅度
					m_RotationY = Mathf.Clamp (m_RotationY, 0, 180);
				} else {
					//底部 旋转
					if (m_initRotation.y >= m_Camera.eulerAngles.y) {
						//逆钟向
						m_RotationY = m_Camera.eulerAngles.y - m_initRotation.y;
						//限制幅度
						m_RotationY = Mathf.Clamp (m_RotationY, -180, 0);
				
					} else {
						//顺钟向
						m_RotationY = -(360f - m_Camera.eulerAngles.y + m_initRotation.y);

						//限制幅度
						m_RotationY = Mathf.Clamp (m_RotationY, -180, 0);
					}
				}

				if (Vector3.Cross (transform.up, initYDriection).x <= 0) {
					//没有旋转 或顺时针右方 旋转
					m_RotationX = m_Camera.eulerAngles.x - m_initRotation.x;
					// Start 300, camera 20 gives 20 - 300 = -280, unwrapped to 80.
					if (m_RotationX < -180f) {
						m_RotationX += 360f;
					}

					m_RotationX = Mathf.Clamp (m_RotationX, 0, xMax);
		
				} else {
					//弯曲 左旋转
					if (m_initRotation.x >= m_Camera.eulerAngles.x) {
						//逆钟向
						m_RotationX = m_Camera.eulerAngles.x - m_initRotation.x;
						//限制幅度
						m_RotationX = Mathf.Clamp (m_RotationX, xMix, 0);
						
					} else {
						//顺钟向
						m_RotationX = -(360f - m_Camera.eulerAngles.x + m_initRotation.x);
						//限制幅度
						m_RotationX = Mathf.Clamp (m_RotationX, xMix, 0);
					}

				
				}


				if (Vector3.Cross (transform.right, initXDriection).z <= 0) {
					//没有旋转 或顺时针右方 旋转
					m_RotationZ = m_Camera.eulerAngles.z - m_initRotation.z;
					if (m_RotationZ < -180f) {
						m_RotationZ += 360f;
					}

						m_RotationZ = Mathf.Clamp (m_RotationZ, 0, zMax);
				
				} else {
					//弯曲 左旋转
					if (m_initRotation.z >= m_Camera.eulerAngles.z) {
						//逆钟向
						m_RotationZ = m_Camera.eulerAngles.z - m_initRotation.z;
						//限制幅度
						m_RotationZ = Mathf.Clamp (m_RotationZ, zMix, 0);
					
					} else {
						//顺钟向
						m_RotationZ = -(360f - m_Camera.eulerAngles.z + m_initRotation.z);
						//限制幅度
						m_RotationZ = Mathf.Clamp (m_RotationZ, zMix, 0);
					}
				
				}
			}
		}


}
