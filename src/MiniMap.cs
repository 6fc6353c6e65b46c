/*
 * Draws the stage's height profile as a line on the minimap and exposes its scale to other code.
 * The first Update while the object is active in the hierarchy takes the current stage's raw
 * heights from GameplayController. It scales them with NormalizeData, samples them with
 * GeneratePoints and draws the result as a Vectrosity line. NormalizeData also sets the static
 * SpreadOfTopology and MinimapTopologyOffsetNormalized as a side effect, so those values reflect
 * the last data passed to it.
 */
using System.Linq;
using UnityEngine;
using Vectrosity;

public class MiniMap : MonoBehaviour
{
    public static float SpreadOfTopology { get; private set; }

    public static float MinimapTopologyOffsetNormalized { get; private set; }

    public Canvas TopologyCanvas;
    public Texture2D TopologyTexture;

    private const float LINE_WEIGHT = 30f;
    private const float MIN_Y = 50f;

    private const float RATIO_HEIGHT = 0.55f;
    /// <summary>
    /// Number of raw samples per drawn point. GetHeightByTile uses the same value to map tiles to
    /// points.
    /// </summary>
    private int steps = 20;
    private float ratioWidth = 1;

    private Vector2[] points;
    private float minimapWidth;
    private float cameraMarkerOffset;
    private RectTransform rectTransform;

    private bool topologyGenerated;

    private void Awake()
    {
        // Taken from the parent rather than from this object. GetMinimapBounds reads its anchors.
        rectTransform = this.gameObject.transform.parent.GetComponent<RectTransform>();
    }

    private void Update()
    {
        // Runs only once. The flag is set before generating, so a failed generation is not retried
        // on the next frame.
        if (!topologyGenerated && gameObject.activeInHierarchy)
        {
            topologyGenerated = true;
            EtapeData etapData = GameplayController.Instance.GetCorrectEtapeData();
            GenerateTopology(etapData.StaticData.RawData);
        }
    }

    private void GenerateTopology(int[] rawData)
    {
        RectTransform rt = GetComponent<RectTransform>();
        minimapWidth = rt.rect.width;
        // Each raw sample gets an equal share of the width: for example, 300 units over 600
        // samples gives 0.5 per sample.
        ratioWidth = minimapWidth / rawData.Length;

        points = GeneratePoints(NormalizeData(rawData, MIN_Y, RATIO_HEIGHT), steps, ratioWidth);

        VectorLine line = new VectorLine("Line", points.ToList(), TopologyTexture, LINE_WEIGHT, LineType.Continuous, Joins.Weld);
        line.Draw();
        line.SetColor(Color.yellow);
        line.rectTransform.localScale = Vector3.one;
        line.rectTransform.localPosition = Vector3.zero;
        line.rectTransform.anchoredPosition = Vector3.zero;
        line.rectTransform.anchorMin = Vector2.zero;
        line.rectTransform.anchorMax = Vector2.zero;
        line.color = new Color(0.87f, 0.79f, 0.47f);
    }

    /// <summary>
    /// Needs at least one value, since data[0] is read without a length check. The height range is
    /// shrunk to at most half of MAX_TOPOLOGY_HEIGHT, then each value is scaled by _ratioHeight and
    /// shifted by offset. Example with the range under that cap (ratio 1), _minY 50 and
    /// _ratioHeight 0.55: inputs 100, 120 and 140 give an offset of -50 and outputs 5, 16 and 27.
    /// </summary>
    public static float[] NormalizeData(int[] data, float _minY, float _ratioHeight)
    {
        int min = data[0];
        int max = data[0];

        for (int i = 1; i < data.Length; i++)
        {
            int height = data[i];

            if (height < min)
                min = height;
            if (height > max)
                max = height;
        }

        float ratio = 1;

        if (max - min > Globals.MAX_TOPOLOGY_HEIGHT / 2.0f)
        {
            ratio = (Globals.MAX_TOPOLOGY_HEIGHT / 2.0f) / (max - min);
        }

        float offset = _minY - (min * ratio);

        SpreadOfTopology = (max - min) / ((Globals.MAX_TOPOLOGY_HEIGHT / 2.0f) + MIN_Y);
        MinimapTopologyOffsetNormalized = offset / 35.0f / 15.36f;

        float[] normailzedData = new float[data.Length];

        for (int i = data.Length - 1; i >= 0; i--)
        {
            normailzedData[i] = data[i] * _ratioHeight * ratio + offset;
        }

        return normailzedData;
    }

    /// <summary>
    /// Keeps every _steps-th height at x = index * _ratioWidth, then ends the line with two points
    /// at the full width that repeat the last sampled height. Example: 45 heights with _steps 20
    /// give 4 points, samples at 0 and 20, then two points at x = 45 * _ratioWidth. Needs at least
    /// _steps heights: with fewer, points.Length - 3 is negative and indexing throws.
    /// </summary>
    public static Vector2[] GeneratePoints(float[] heights, int _steps, float _ratioWidth)
    {
        Vector2[] points = new Vector2[(heights.Length / _steps) + 2];

        for (int i = 0; i <= heights.Length - _steps; i += _steps)
        {
            points[i / _steps] = new Vector2(i * _ratioWidth, heights[i]);
        }

        points[points.Length - 2] = new Vector2(heights.Length * _ratioWidth, points[points.Length - 3].y);
        points[points.Length - 1] = new Vector2(heights.Length * _ratioWidth, points[points.Length - 3].y);

        return points;
    }

    private float GetHeightByTile(int tileNumber)
    {
        if (points == null)
            return 0;

        // The index is clamped to the point array, so tile 45 with steps 20 reads points[2] and
        // any tile past the end reads the last point. Before the line is generated the method
        // returns 0.
        int index = tileNumber / steps;

        if (index > points.Length - 1)
            index = points.Length - 1;
        else if (index < 0)
            index = 0;

        return points[index].y;
    }

    public float GetRatioWidth()
    {
        return ratioWidth;
    }

    public float GetMinimapWidth()
    {
        return minimapWidth;
    }

    public Vector2 GetMinimapBounds()
    {
        return new Vector2(rectTransform.anchorMin.x, rectTransform.anchorMax.x);
    }
}
