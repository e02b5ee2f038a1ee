/*
 * Component that only holds a text string set on it.
 */
using UnityEngine;

public class animatorstr : MonoBehaviour {
	public string text;
}
