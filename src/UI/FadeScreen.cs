using UnityEngine;

/// <summary>
/// A screen that always fades in and out: it carries a FadeTransition, added when the object
/// has none.
/// </summary>
public abstract class FadeScreen : AbstractScreen
{
    protected virtual void Awake()
    {
        if (GetComponent<FadeTransition>() == null)
        {
            gameObject.AddComponent<FadeTransition>();
        }
    }
}
