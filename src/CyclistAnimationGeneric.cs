using UnityEngine;

/// <summary>
/// Plays one named LWF animation and holds a requested name and frame rate until the LWF instance
/// exists.
/// </summary>
public class CyclistAnimationGeneric : LWFObject {
	private bool setup = false;
	protected string currentAnimation = "common_biker";

	private int frameRate = 30; // current framerate

	// Use this for initialization
	public virtual void Start () {
	
	}
	
	// Update is called once per frame
	public override void Update () {
		base.Update();

		// Setup runs once, on the first frame where the LWF is loaded and an animation name is
		// set.
		if (!setup && lwf != null && currentAnimation != null && currentAnimation != string.Empty)
		{
			setup = true;
			PlayCyclistAnimation(currentAnimation);
			
			// We need to disable this "features" to be able to share the same renderer 
			
			MeshRenderer renderer = GetComponent<MeshRenderer>();
			// Light and reflection probes are turned off here so the same renderer can be shared
			// between riders.
			renderer.useLightProbes = false;
			renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		}
	}

	public void PlayCyclistAnimation(string name)
	{
		currentAnimation = name;
		if (lwf != null)
		{
			lwf.rootMovie.GotoAndPlay(currentAnimation);
			lwf.SetFrameRate(frameRate);
		}
		else
		{
			// Without the LWF, clearing setup makes Update replay the stored name and rate once it
			// loads.
			setup = false;
		}
	}

	public int GetFrameRate()
	{
		// Reads the LWF directly and throws when it is not loaded yet.
		return lwf.frameRate;
	}

	public void SetFrameRate(int value)
	{
		frameRate = value;

		if (lwf != null)
		{
			lwf.SetFrameRate(frameRate);
		}
		else
		{
			setup = false;
		}
	}
}
