// Stand-in for Vectrosity's VectorLine (line-drawing library; not rebuilt): keeps the line's
// colour on a UI object of its own; points, width, texture, type and joins are not kept and
// nothing is drawn.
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
        public Color color = Color.white;

        /// <summary>
        /// The line's UI object; Draw puts it under the shared "VectorCanvas" the first time.
        /// </summary>
        public RectTransform rectTransform;

        private static GameObject vectorCanvas;

        public VectorLine(string _name, List<Vector2> points, Texture2D _texture, float width, LineType _lineType, Joins _joins)
        {
            name = _name;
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
        }

        public void SetColor(Color _color)
        {
            color = _color;
        }
    }
}
