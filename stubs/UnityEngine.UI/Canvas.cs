// Stand-in for UnityEngine's Canvas, CanvasGroup and CanvasRenderer (engine UI core; not rebuilt): holders of
// their settings. CanvasGroup's alpha is what fades animate; its interactable flag covers the widgets below it.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        /// <summary>Opacity of everything below, kept between 0 and 1.</summary>
        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
