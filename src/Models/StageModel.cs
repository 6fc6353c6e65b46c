/*
 * Screen model for one stage, linked back to its competition through parentModel.
 */
using Models;

namespace Models
{
    public class StageModel : AbstractScreenModel
    {
        public enum StageType
        {
            NORMAL
        }

        public string name;

        public StageType stageType;

        public CompetitionModel parentModel;

    }
}
