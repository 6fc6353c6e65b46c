// Stand-in for Vectrosity's VectorLine (line-drawing library; not rebuilt): keeps the line's
// points, width, texture and colour on a UI object of its own; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
        Discrete,
        Points
    }

    public enum Joins
    {
        Fill,
        Weld,
        None
    }

    public class VectorLine
    {
        public string name;
        public List<Vector2> points2;
        public Texture2D texture;
        public float lineWidth;
        public LineType lineType;
        public Joins joins;
        public Color color = Color.white;

        /// <summary>
        /// The line's UI object; Draw puts it under the shared "VectorCanvas" the first time.
        /// </summary>
        public RectTransform rectTransform;

        /// <summary>
        /// Number of segments the last Draw laid out.
        /// </summary>
        public int drawnSegments;

        private static GameObject vectorCanvas;

        public VectorLine(string _name, List<Vector2> points, Texture2D _texture, float width, LineType _lineType, Joins _joins)
        {
            name = _name;
            points2 = points;
            texture = _texture;
            lineWidth = width;
            lineType = _lineType;
            joins = _joins;
            rectTransform = new GameObject(name).AddComponent<RectTransform>();
        }

        public void Draw()
        {
            if (rectTransform.parent == null)
            {
                if (vectorCanvas == null)
                {
                    vectorCanvas = new GameObject("VectorCanvas");
                    vectorCanvas.AddComponent<Canvas>();
                }
                rectTransform.SetParent(vectorCanvas.transform, false);
            }

            switch (lineType)
            {
                case LineType.Continuous:
                    drawnSegments = points2.Count > 1 ? points2.Count - 1 : 0;
                    break;
                case LineType.Discrete:
                    drawnSegments = points2.Count / 2;
                    break;
                default:
                    drawnSegments = points2.Count;
                    break;
            }
        }

        public void SetColor(Color _color)
        {
            color = _color;
        }
    }
}
