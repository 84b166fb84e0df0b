namespace JalnoTo.Models
{
    /// <summary>
    /// The account data sent to register a user or to reset its password.
    /// </summary>
    public class Login
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Pass { get; set; }

        public string TempPass { get; set; }
    }
}
