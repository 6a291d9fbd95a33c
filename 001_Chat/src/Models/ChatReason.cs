/*
 * One selectable chat reason; Selected is the mutable flag for the user's choice.
 */
namespace Chat.Models
{
    public class ChatReason
    {
        public bool Selected { get; set; }
        public int ReasonID { get; set; }
        public string Reason { get; set; }
        public string WorkgroupQueueName { get; set; }
        public string WAWelcomeTextFlag { get; set; }

    }
}
