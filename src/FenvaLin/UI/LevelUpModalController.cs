using TMPro;

namespace FenvaLin.UI
{
    /// <summary>
    /// Congratulates the player on reaching a new level.
    /// </summary>
    public class LevelUpModalController : AbstractModalController
    {
        public TextMeshProUGUI LabelLevel;

        /// <summary>
        /// Shows the level reached; the caller opens the modal after this.
        /// </summary>
        public void PrepareToShow(int levelReached)
        {
            LabelLevel.text = levelReached.ToString();
        }
    }
}
