/*
 * Describes the action attached to a bot message. ChatMessageHelper reads its options,
 * pillButtons, OrderList and NearestStores lists to classify messages. isClientAction defaults to
 * false, while isDefaultWorkgroup is nullable so an absent value stays distinct from false.
 */
using System.Collections.Generic;

namespace Chat.Models
{
    public class BotAction
    {
        public string type { get; set; }
        public bool idv { get; set; }
        public string workgroup { get; set; }
        public bool isClientAction { get; set; } = false;
        public string src { get; set; }
        public List<string> options { get; set; }
        public object style { get; set; }
        public bool isDisconnect { get; set; }
        public bool? isDefaultWorkgroup { get; set; }
        public string typeFor { get; set; }
        public List<PillButton> pillButtons { get; set; }
        public List<OrderList> OrderList { get; set; }
        public bool isOrderMissing { get; set; }
        public bool isReCheckItems { get; set; }
        public bool preIDVCollection { get; set; }
        public NearestStoreResult NearestStores { get; set; }
    }
}
