/*
 * Flat data row with an integer Index and two string fields, no logic.
 */
using System;

namespace JalnoTo.Models
{
    public class ResultsTimesModel
    {
        public int Index { get; set; }

        public string Nom_Complet { get; set; }

        public string Temps_Real { get; set; }
    }
}
