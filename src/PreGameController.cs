using UnityEngine;

/// <summary>
/// The pre-race part of the gameplay UI, referenced by GameplayUI; its content is set in the scene.
/// </summary>
public class PreGameController : MonoBehaviour
{
}
