/*
 * Screen model for one career step, holding its competitions and a link back to its CareerModel;
 * the competition list starts empty.
 */
using System.Collections.Generic;

namespace Models
{
    public class CareerStepModel : AbstractScreenModel
    {
        public string name;

        public bool locked;

        internal CareerStepStateData staticStepStateData;

        // Lista de competiciones
        public List<CompetitionModel> competitionList = new List<CompetitionModel>();

        public CareerModel parentModel;
    }
}
