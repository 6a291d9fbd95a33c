/*
 * Collects one poll of advisor chat updates: content, member and interaction-changed messages,
 * each list starting empty. The two typing checks look only at ChatMembersChanged across every
 * member message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Chat.Models
{
    public class AdvisorChatGetMessagesResponse
    {
        public IList<AdvisorChatContentsMessage> ChatContentsMessage { get; set; }
        public IList<AdvisorChatMembersMessage> ChatMembersMessage { get; set; }
        public IList<AdvisorInteractionChangedMessage> ChatInteractionChangedMessage { get; set; }

        public AdvisorChatGetMessagesResponse()
        {
            ChatContentsMessage = new List<AdvisorChatContentsMessage>();
            ChatMembersMessage = new List<AdvisorChatMembersMessage>();
            ChatInteractionChangedMessage = new List<AdvisorInteractionChangedMessage>();
        }

        /// <summary>
        /// True if any changed member has IsTyping true; with no changed members it is false.
        /// </summary>
        public bool StartedTyping()
        {
            return ChatMembersMessage.SelectMany(cmm => cmm.ChatMembersChanged).Select(cmc => cmc.IsTyping).Contains(true);
        }

        /// <summary>
        /// True if any changed member has IsTyping false. A mix of typing and non-typing members
        /// makes both checks true at once.
        /// </summary>
        public bool StoppedTyping()
        {
            return ChatMembersMessage.SelectMany(cmm => cmm.ChatMembersChanged).Select(cmc => cmc.IsTyping).Contains(false);
        }
    }
}
