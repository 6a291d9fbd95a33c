namespace chat
{
    /// <summary>
    /// One line of the session list: who said it and what was said, bound by SessionPage's item template.
    /// </summary>
    public class Message
    {
        public string User { get; set; }
        public string Text { get; set; }
    }
}
