/*
 * Store names that ChatAdapter shows, unchanged, as tappable choices.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class NearestStoreResult
    {
        public List<string> Stores { get; set; }
    }
}
