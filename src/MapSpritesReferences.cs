using UnityEngine;

/// <summary>
/// Per-environment road art settings, registered in PrefabDatabase as "MapSpritesReferences_" +
/// environment name by the environment bundle.
/// </summary>
public class MapSpritesReferences : MonoBehaviour
{
    /// <summary>
    /// Width of one road element sprite, in pixels.
    /// </summary>
    public float RoadElementWidth = 256f;

    /// <summary>
    /// Above 0 the environment's art asks for a wider camera view (smaller orthographic size).
    /// </summary>
    public int DescreasedCameraZoom;
}
