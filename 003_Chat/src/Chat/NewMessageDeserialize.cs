namespace Chat
{
    /// <summary>
    /// A message the server numbered and dated. OwnerID is the sender's member id.
    /// </summary>
    public class NewMessageDeserialize
    {
        public int ID { get; set; }
        public int OwnerID { get; set; }
        public string Date { get; set; }
        public string Message { get; set; }
    }
}
