/*
 * A runner as shown on a profile: identity, place, a date, the picture reference, whether a
 * friend, and the profile's privacy setting.
 */
using System;

namespace JalnoTo.Models
{
    public class RunnerModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public DateTime Date { get; set; }

        public string Picture { get; set; }

        public bool IsFriend { get; set; }

        public ProfilePrivacy Privacy { get; set; }
    }
}
