namespace Chat.Models
{
    /// <summary>
    /// Lower-case like BotAction, to match the serialised payload fields.
    /// </summary>
    public class PillButton
    {
        public string text { get; set; }
    }
}
