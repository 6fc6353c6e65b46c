/*
 * Body animation layer; Start runs the base setup, then loads the body LWF asset.
 */
using UnityEngine;

public class CyclistAnimationMain : CyclistAnimationGeneric {
	// Use this for initialization
	public override void Start () {
		base.Start(); // essential
		Load("LWF/FenvaLin_Biker_All_body", 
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
