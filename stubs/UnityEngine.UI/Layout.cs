// Stand-in for UnityEngine.UI's ScrollRect, Mask and layout components (HorizontalLayoutGroup, GridLayoutGroup,
// LayoutElement, AspectRatioFitter) (engine UI library; not rebuilt): holders of their settings; no layout is
// computed, since nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        /// <summary>How much of its speed a released scroll keeps per second (engine default 0.135).</summary>
        public float decelerationRate { get; set; } = 0.135f;
    }

    public class Mask : UIBehaviour
    {
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    public class LayoutElement : UIBehaviour
    {
        /// <summary>-1 means unset, as in the engine.</summary>
        public float preferredWidth { get; set; } = -1f;
    }

    public class AspectRatioFitter : UIBehaviour
    {
    }
}
