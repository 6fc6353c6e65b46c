/*
 * Screen model for a career: its name, type and locked flag, plus a list of steps that starts
 * empty, not null.
 */
using System.Collections.Generic;

namespace Models
{
    public class CareerModel : AbstractScreenModel
    {
        public enum CarrerType
        {
            NORMAL
        }

        public string name;

        public CarrerType type;

        public bool locked;

        // Lista de carreras
        public List<CareerStepModel> carrerStepList = new List<CareerStepModel>();

    }
}
