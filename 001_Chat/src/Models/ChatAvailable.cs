namespace Chat.Models
{
    /// <summary>
    /// Text shown when the chat cannot be had.
    /// </summary>
    public class ChatAvailable
    {
        public string MessageText { get; set; }
    }
}
