/*
 * Splits member updates into added, changed and removed lists, each starting empty. Only
 * ChatMembersChanged is read by the typing checks in AdvisorChatGetMessagesResponse.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class AdvisorChatMembersMessage
    {
        public IList<AdvisorChatMember> ChatMembersAdded { get; set; }
        public IList<AdvisorChatMember> ChatMembersChanged { get; set; }
        public IList<AdvisorChatMember> ChatMembersRemoved { get; set; }

        public AdvisorChatMembersMessage()
        {
            ChatMembersAdded = new List<AdvisorChatMember>();
            ChatMembersChanged = new List<AdvisorChatMember>();
            ChatMembersRemoved = new List<AdvisorChatMember>();
        }
    }
}
