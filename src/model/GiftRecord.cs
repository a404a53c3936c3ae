/*
 * A gift given to a student, with its points, name and a separate score name.
 */
namespace RJ_Academic_Situation.model
{
    public class GiftRecord
    {
        public string studentId { get; set; }
        public int? giftScore { get; set; }
        public string giftName { get; set; }
        public string giftScoreName { get; set; }
    }
}
