// Stand-in for TextMesh Pro's TextMeshProUGUI (outside UI library; not rebuilt): a UI graphic that holds its
// text (rich-text tags kept as written), color and font material; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        private string m_Text = "";

        /// <summary>What the label shows (the host prints it); null reads back as "".</summary>
        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Material fontMaterial { get; set; }
    }
}
