using UnityEngine;

/// <summary>
/// Drives the canvas particle emitters under it as one animation, either until it is switched off
/// or for a number of seconds.
/// </summary>
public class CanvasParticleAnimationController : MonoBehaviour
{
    private CanvasParticleEmitter[] emitters;
    private bool playing;

    /// <summary>
    /// Seconds left to play; negative while it plays until switched off.
    /// </summary>
    private float timeLeft = -1f;

    /// <summary>
    /// Switches the animation on or off. It can be called every frame: the emitters restart only
    /// when it goes from off to on. seconds above 0 plays it that long (again from now when
    /// called while playing); -1 plays it until it is switched off.
    /// </summary>
    public void UpdateAnimationEmitters(bool enable, int seconds)
    {
        if (emitters == null)
        {
            emitters = GetComponentsInChildren<CanvasParticleEmitter>(true);
        }

        if (enable)
        {
            if (!playing)
            {
                playing = true;
                for (int i = 0; i < emitters.Length; i++)
                {
                    emitters[i].RestartEmitter();
                }
            }
            timeLeft = seconds > 0 ? seconds : -1f;
        }
        else if (playing)
        {
            playing = false;
            for (int i = 0; i < emitters.Length; i++)
            {
                emitters[i].PauseEmitter();
            }
        }
    }

    void Update()
    {
        if (playing && timeLeft > 0f)
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0f)
            {
                UpdateAnimationEmitters(false, -1);
            }
        }
    }
}
