using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, pulses an image's colour back and forth between two colours. Disabling it
/// stops the pulse where it is; the owner resets the colour.
/// </summary>
public class GenericAnimationColorChange : MonoBehaviour
{
    public Image target;

    public Color fromColor = Color.white;
    public Color toColor = Color.red;

    /// <summary>
    /// Seconds for a full pulse, there and back.
    /// </summary>
    public float period = 1f;

    private float time;

    void OnEnable()
    {
        time = 0f;
    }

    void Update()
    {
        time += Time.deltaTime;
        target.color = Color.Lerp(fromColor, toColor, Mathf.PingPong(time * 2f / period, 1f));
    }
}
