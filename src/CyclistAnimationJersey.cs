/*
 * Jersey animation layer; Start runs the base setup, then loads the jersey LWF asset.
 */
using UnityEngine;

public class CyclistAnimationJersey : CyclistAnimationGeneric {
	// Use this for initialization
	public override void Start () {
		base.Start(); // essential
		Load("LWF/FenvaLin_Biker_All_jersey", 
		     "LWF/", 
		     string.Empty, 
		     0.0f, 
		     1.0f, 
		     0, 
		     null, 
		     true, 
		     null);
	}
}
