namespace JalnoTo.Models
{
    /// <summary>
    /// A message between two runners; Id 0 means it is not stored yet. FotoSender is the
    /// extension of the sender's picture.
    /// </summary>
    public class PrivateMessage
    {
        public int Id { get; set; }

        public int Sender { get; set; }

        public int Receiver { get; set; }

        public string Content { get; set; }

        public string SenderName { get; set; }

        public string FotoSender { get; set; }

        public bool IsRead { get; set; }
    }
}
