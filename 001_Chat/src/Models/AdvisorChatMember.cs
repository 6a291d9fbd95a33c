/*
 * One chat participant as reported by the advisor chat; the response's typing checks read
 * IsTyping.
 */
namespace Chat.Models
{
    public class AdvisorChatMember
    {
        public string ChatMemberType { get; set; }
        public string DisplayName { get; set; }
        public string InteractionID { get; set; }
        public string UserID { get; set; }
        public bool IsTyping { get; set; }
    }
}
