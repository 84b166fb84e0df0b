/*
 * Defines equality between ResultModel instances for distinct, grouping or hash-based lookups.
 * Null handling matches the race and runner comparers: two nulls are equal and one null is not.
 * Otherwise ten fields, from ClasificationId through Year, must all match.
 */
using System;
using System.Collections.Generic;

namespace JalnoTo.Models
{
    class ResultModelComparer : IEqualityComparer<ResultModel>
    {
        public bool Equals(ResultModel item1, ResultModel item2)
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
                retorno =
                    item1.ClasificationId.Equals(item2.ClasificationId) &&
                    item1.ImportId == item2.ImportId &&
                    item1.Race == item2.Race &&
                    item1.RaceId == item2.RaceId &&
                    item1.Date == item2.Date &&
                    item1.Distance == item2.Distance &&
                    item1.Runner == item2.Runner &&
                    item1.Place == item2.Place &&
                    item1.Time == item2.Time &&
                    item1.Year == item2.Year;
            }

            return retorno;
        }

        public int GetHashCode(ResultModel item)
        {
            // Only ClasificationId feeds the hash, so results sharing that id land in one bucket
            // and are then told apart by the full field check in Equals.
            return new { item.ClasificationId }.GetHashCode();
        }
    }
}
