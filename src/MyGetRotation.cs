/*
 * Reads this transform's local Euler angles at start through reflection on the non-public
 * Transform members rotationOrder and GetLocalEulerAngles, and stores them in m_initRotation.
 */
using UnityEngine;
using System;
using System.Reflection;

public class MyGetRotation : MonoBehaviour {
	public float m_RotationX;
	public float m_RotationY;
	public float m_RotationZ;
	public Vector3 m_initRotation;
	// Use this for initialization
	void Start ()
	{
		m_initRotation = GetLocalAngles ();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	Vector3 GetLocalAngles()
	{
		Type tsForm = transform.GetType();
		PropertyInfo  pi = tsForm.GetProperty("rotationOrder", BindingFlags.NonPublic | BindingFlags.Instance);
		
		object ovalue = pi.GetValue(transform, null);
		
		MethodInfo mInfo = tsForm.GetMethod("GetLocalEulerAngles", BindingFlags.NonPublic | BindingFlags.Instance);
		
		object res1 = mInfo.Invoke(transform, new object[]{ovalue});

		return (Vector3)res1;
	}

	/// <summary>
	/// Turns text like "(1, 2, 3)" into a Vector3 by removing the parentheses and parsing the three
	/// comma-separated parts; fewer than three parts throws.
	/// </summary>
	Vector3 Parse(string name)
	{
		name = name.Replace ("(", string.Empty).Replace (")", string.Empty);
		string[] str = name.Split (',');
		return new Vector3 (float.Parse (str [0]), float.Parse (str [1]),float.Parse (str [2]));
	}
}
