/*
 * One advisor message with its text, time and sender, where the sender starts as an empty member.
 */
using System;

namespace Chat.Models
{
    public class AdvisorMessage
    {
        public AdvisorChatMember ChatMember { get; set; }
        public string Text { get; set; }
        public DateTime Timestamp { get; set; }

        public AdvisorMessage()
        {
            ChatMember = new AdvisorChatMember();
        }
    }
}
