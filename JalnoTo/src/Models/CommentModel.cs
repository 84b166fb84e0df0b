/*
 * Pairs a comment's text with its race, the two values IRaceService.AddComments takes.
 */
namespace JalnoTo.Models
{
    public class CommentModel
    {
        public string Content { get; set; }

        public int RaceId { get; set; }
    }
}
