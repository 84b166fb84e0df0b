/*
 * Lets collections and LINQ treat two RunnerModel objects as the same runner when their identity,
 * profile and flag fields agree. Both null counts as equal, and exactly one null as unequal.
 */
using System;
using System.Collections.Generic;

namespace JalnoTo.Models
{
    class RunnerModelComparer : IEqualityComparer<RunnerModel>
    {
        public bool Equals(RunnerModel item1, RunnerModel item2)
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
                // Eight fields are compared, including IsFriend and Privacy, so the same runner
                // with a changed friend status is a different item.
                retorno =
                    item1.Id.Equals(item2.Id) &&
                    item1.Name == item2.Name &&
                    item1.Address == item2.Address &&
                    item1.City == item2.City &&
                    item1.Date == item2.Date &&
                    item1.Picture == item2.Picture &&
                    item1.IsFriend == item2.IsFriend &&
                    item1.Privacy == item2.Privacy;
            }

            return retorno;
        }

        public int GetHashCode(RunnerModel item)
        {
            // The hash uses Id only, which Equals also requires to match.
            return new { item.Id }.GetHashCode();
        }
    }
}
