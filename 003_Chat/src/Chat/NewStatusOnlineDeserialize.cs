namespace Chat
{
    /// <summary>
    /// A member going online or offline.
    /// </summary>
    public class NewStatusOnlineDeserialize
    {
        public int ID { get; set; }
        public bool OnlineStatus { get; set; }
    }
}
