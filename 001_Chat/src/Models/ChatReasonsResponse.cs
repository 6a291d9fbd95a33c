/*
 * List of reasons wrapped by the BotMessage reasons constructor.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class ChatReasonsResponse
    {
        public List<ChatReason> ChatReason { get; set; }
    }
}
