using UnityEngine;

/// <summary>
/// "+points" that rises over a rider's head and disappears when he scores at a sprint or a
/// mountain gate, coloured by the kind of points.
/// </summary>
public class CyclistPointsAquiredAnimation : MonoBehaviour
{
    public TextMesh PointsLabel;

    public Color SprintPointsColor = Color.green;
    public Color MountainPointsColor = Color.red;

    /// <summary>
    /// Seconds the points stay up, and how far (in scene units) they rise meanwhile.
    /// </summary>
    public float duration = 1.5f;
    public float rise = 1f;

    private Vector3 startPosition;
    private bool startPositionKnown;
    private float timeLeft;

    public void Show(EtapeGateType type, int points)
    {
        if (!startPositionKnown)
        {
            startPosition = transform.localPosition;
            startPositionKnown = true;
        }
        transform.localPosition = startPosition;

        PointsLabel.text = "+" + points;
        PointsLabel.color = IsMountain(type) ? MountainPointsColor : SprintPointsColor;

        timeLeft = duration;
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (timeLeft <= 0f)
        {
            return;
        }

        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            transform.localPosition = startPosition;
            gameObject.SetActive(false);
            return;
        }

        float t = 1f - timeLeft / duration;
        transform.localPosition = startPosition + new Vector3(0f, rise * t, 0f);
    }

    private static bool IsMountain(EtapeGateType type)
    {
        return type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC || type == EtapeGateType.GATE_TYPE_MOUNTAIN_1 || type == EtapeGateType.GATE_TYPE_MOUNTAIN_2 || type == EtapeGateType.GATE_TYPE_MOUNTAIN_3 || type == EtapeGateType.GATE_TYPE_MOUNTAIN_4;
    }
}
