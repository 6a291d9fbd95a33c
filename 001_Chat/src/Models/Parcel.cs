/*
 * Holds one order's number, its date as text, and its item details.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class Parcel
    {
        public int OrderID
        {
            get;
            set;
        }
        public string OrderDate
        {
            get;
            set;
        }
        public List<ItemDetail> Items
        {
            get;
            set;
        }
        public Parcel()
        {
            // Starts empty so items can be added without a null check.
            Items = new List<ItemDetail>();
        }
    }
}
