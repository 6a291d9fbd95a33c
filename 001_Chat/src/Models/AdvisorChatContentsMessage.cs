/*
 * Carries the advisor messages added in one chat-contents update, starting as an empty list.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class AdvisorChatContentsMessage
    {
        public IList<AdvisorMessage> MessagesAdded { get; set; }

        public AdvisorChatContentsMessage()
        {
            MessagesAdded = new List<AdvisorMessage>();
        }
    }
}
