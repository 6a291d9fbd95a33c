/*
 * Parameters for a chat-availability request; IsMobileApp is a public field that defaults to true.
 */
namespace Chat.Models
{
    public class ChatAvailableParam
    {
        public string Department { get; set; }
        public string ChatInteractionId{ get; set; }
        public string MobileAppDevice { get; set; }
        public bool IsMobileApp = true;
    }
}
