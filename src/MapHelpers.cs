using UnityEngine;

/// <summary>
/// Conversions between the screen and the race scene. The scene is laid out for a virtual screen
/// Globals.VIRTUAL_HEIGHT pixels high seen through an orthographic size of
/// Globals.SCENE_ORTHOGRAPHIC_SIZE, so 100 pixels make one scene unit.
/// </summary>
public static class MapHelpers
{
    /// <summary>
    /// Width of the camera view in scene values, from the screen's aspect ratio.
    /// </summary>
    public static float GetCameraViewInSceneValue()
    {
        float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 4f / 3f;
        return Globals.SCREEN_HEIGHT * aspect;
    }

    public static float PixelValueToSceneValue(float pixels)
    {
        return pixels * Globals.SCREEN_HEIGHT / Globals.VIRTUAL_HEIGHT;
    }
}
