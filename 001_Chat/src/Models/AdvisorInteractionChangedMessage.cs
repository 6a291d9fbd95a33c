/*
 * Holds the changed chat attributes as string pairs, starting with an empty dictionary.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class AdvisorInteractionChangedMessage
    {
        public IDictionary<string, string> ChatAttributes { get; set; }

        public AdvisorInteractionChangedMessage()
        {
            ChatAttributes = new Dictionary<string, string>();
        }
    }
}
