/*
 * Data holder carrying a username, a message text and a key string.
 */
namespace chat
{
    public class jsonmessage
    {
        public jsonmessage()
        {
        }

        public string username { get; set; }
        public string message { get; set; }
        public string key { get; set; }
    }
}
