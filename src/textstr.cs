/*
 * Component that only holds a text string set on it.
 */
using UnityEngine;

public class textstr : MonoBehaviour {
	public string text;
}
