/*
 * Holds one race's data as plain settable properties with no logic; the explicit parameterless
 * constructor leaves every property at its default value.
 */
using System;

namespace JalnoTo.Models
{
    public class RaceModel
    {
        public int Id { get; set; }

        public string Area { get; set; }

        public int Country { get; set; }

        public string Name { get; set; }

        public string Place { get; set; }

        public string Type { get; set; }

        public bool Canceled { get; set; }

        public int Distance { get; set; }

        public string Editions { get; set; }

        public string Time { get; set; }

        public string Price { get; set; }

        public string Organizer { get; set; }

        public string Web { get; set; }

        /// <summary>
        /// Latitude and Longitude are strings rather than numbers, so any calculation with them
        /// must parse them first.
        /// </summary>
        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public DateTime Date { get; set; }

        public RaceModel()
        {
        }
    }
}
