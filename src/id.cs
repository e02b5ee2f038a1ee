/*
 * Holds one integer index, editable in the Inspector, on a GameObject.
 */
using UnityEngine;

public class id : MonoBehaviour {

    public int index;

}
