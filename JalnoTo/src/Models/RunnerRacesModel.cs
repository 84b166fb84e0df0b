/*
 * Flat data row for one race entry, with a numeric Dist, a DateTime Data_Cursa and the rest as
 * strings.
 */
using System;

namespace JalnoTo.Models
{
    public class RunnerRacesModel
    {
        public string Cursa { get; set; }

        public int Dist { get; set; }

        public DateTime Data_Cursa { get; set; }

        public string Lloc { get; set; }

        public string Provicia { get; set; }

        public string Estat { get; set; }

        public string Temps { get; set; }
    }
}
