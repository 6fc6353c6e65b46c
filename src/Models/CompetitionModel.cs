/*
 * Screen model for one competition in a career step, combining name, type and a parent link with
 * static data, state and state data, plus a stage list that starts empty.
 */
using System.Collections.Generic;

namespace Models
{
    public class CompetitionModel : AbstractScreenModel
    {
        public enum CompetitionType
        {
            GROUPS, COMPETITION
        }

        public string name;

        public CompetitionType type;

        public CareerStepModel parentModel;
        
        public CompetitionStaticData staticData;
        public CompetitionStateType state;
        public CompetitionStateData stateData;

        // Lista de etapas
        public List<StageModel> stages = new List<StageModel>();

    }
}
