/*
 * Plain data holder for one item's description and its quantity.
 */
namespace Chat.Models
{
    public class ItemDetail
    {
        public string Description { get; set; }
        public int Quantity { get; set; }
    }
}
