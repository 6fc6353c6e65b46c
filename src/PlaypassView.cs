/*
 * One pass icon; Active is shown while that pass is held.
 */
using UnityEngine;

public class PlaypassView : MonoBehaviour {

    public GameObject Active;
}
