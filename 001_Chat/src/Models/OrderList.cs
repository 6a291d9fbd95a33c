/*
 * One order's number and date; ChatAdapter joins them with a space.
 */
namespace Chat.Models
{
    public class OrderList
    {
        public string OrderNumber { get; set; }
        public string OrderDate { get; set; }
    }
}
