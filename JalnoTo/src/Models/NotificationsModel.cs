using System;

namespace JalnoTo.Models
{
    /// <summary>
    /// A friend request: Id is the runner who sent it.
    /// </summary>
    public class NotificationsModel
    {
        public int Id { get; set; }

        public NotificationType Type { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Picture { get; set; }

        public DateTime Date { get; set; }

        public bool IsRead { get; set; }
    }
}
