namespace Chat
{
    /// <summary>
    /// A member the server announces, online or not.
    /// </summary>
    public class NewUserDeserialize
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool OnlineStatus { get; set; }
    }
}
