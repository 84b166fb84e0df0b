/*
 * Decides when two RaceModel instances count as the same race, for LINQ distinct or hash-based
 * collections. Two nulls are equal, a null against a non-null is not, and otherwise nine fields
 * must all match.
 */
using System;
using System.Collections.Generic;

namespace JalnoTo.Models
{
    class RaceModelComparer : IEqualityComparer<RaceModel>
    {
        public bool Equals(RaceModel item1, RaceModel item2)
        {
            var retorno = false;

            if (item1 == null && item2 == null)
            {
                retorno = true;
            }
            else if ((item1 != null && item2 == null) || (item1 == null && item2 != null))
            {
                retorno = false;
            }
            else
            {
                // Country, Time, Price, Organizer, Web and the coordinates are not compared, so
                // races differing only in those count as equal.
                retorno =
                    item1.Id.Equals(item2.Id) &&
                    item1.Name == item2.Name &&
                    item1.Area == item2.Area &&
                    item1.Canceled == item2.Canceled &&
                    item1.Date == item2.Date &&
                    item1.Distance == item2.Distance &&
                    item1.Editions == item2.Editions &&
                    item1.Place == item2.Place &&
                    item1.Type == item2.Type;
            }

            return retorno;
        }

        public int GetHashCode(RaceModel item)
        {
            // Hashing by Id alone stays consistent with Equals, since equal races always share an
            // Id.
            return new { item.Id }.GetHashCode();
        }
    }
}
