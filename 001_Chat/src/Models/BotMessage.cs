/*
 * One item in the chat list, built empty or from a reasons or availability response. IsNewMessage
 * starts true and MessageRead starts false. ReadMessage sets MessageRead to true, and nothing in
 * this class sets it back.
 */
using System;

namespace Chat.Models
{
    public class BotMessage
    {
        public string Text { get; set; }
        public string MessageId { get; set; }
        public bool isUserMessage { get; set; }
        public string ConversationId { get; set; }
        public string ChatInteractionId { get; set; }
        public BotAction action { get; set; }
        public DateTime createdAt { get; set; }
        public string MemberType { get; set; }
        public bool IsLongestWait { get; set; }
        public object Attribute { get; set; }
        public bool IsMultipleChoiceQuestion { get; set; }
        public bool MessageRead { get; set; } = false;
        public ChatReasonsResponse ChatReasons { get; set; }
        public bool SelectionConfirmed { get; set; }
        public bool IsTypingIdentifier { get; set; }
        public bool IsNewMessage = true;

        public BotMessage()
        {

        }

        /// <summary>
        /// Stores the reasons in Attribute and ChatReasons, which IsChatReasonsMessage reads.
        /// </summary>
        public BotMessage(ChatReasonsResponse response)
        {
            Text = "ChatReasons";
            Attribute = response;
            ChatReasons = response;
            IsMultipleChoiceQuestion = true;
        }

        /// <summary>
        /// Only the text and Attribute are set, and IsMultipleChoiceQuestion stays false, so every
        /// ChatMessageHelper check returns false for this message.
        /// </summary>
        public BotMessage(ChatAvailable response)
        {
            Text = response.MessageText;
            Attribute = response;
        }


        /// <summary>
        /// Idempotent: calling it again leaves MessageRead true.
        /// </summary>
        public void ReadMessage()
        {
            MessageRead = true;
        }
    }
}
