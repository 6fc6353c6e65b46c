using UnityEngine;

/// <summary>
/// A gate object on the road (start, intermediate sprint, mountain, restock or finish), built by
/// MapBuilder over the stage's gate data.
/// </summary>
public class Gate : MonoBehaviour
{
    public EtapeGateData Data;

    /// <summary>
    /// Scene position on the road: x where riders cross it, y the road height there.
    /// </summary>
    public Vector2 Position;

    public Vector2 GetPosition()
    {
        return Position;
    }

    public bool IsFinishingLine()
    {
        return Data != null && (Data.StaticData.IsFinishLine || Data.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE);
    }
}
