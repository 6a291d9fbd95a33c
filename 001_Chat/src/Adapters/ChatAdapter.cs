/*
 * Shows the shared ChatDataContext.Messages list in a RecyclerView. ItemCount and every bind read
 * that list directly, so the adapter keeps no copy of its own. Each row is a bare LinearLayout
 * that OnBindViewHolder empties and refills, using the first ChatMessageHelper test that matches
 * to choose the text and the choice list. AddChoices hooks each choice to
 * ChatDataContext.SelectOptionAsync.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Chat.Helpers;
using Chat.Models;

namespace Chat.Adapters
{
    /// <summary>
    /// Lists ChatDataContext.Messages, one row a message: the user's on the right, the rest on the left. A question
    /// (reasons, stores, orders, pills or options) lists its choices under its text, and until one is confirmed a
    /// tap on a choice answers it through ChatDataContext.
    /// </summary>
    public class ChatAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => ChatDataContext.Messages.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The holder wraps an empty layout and all content is added at bind time, so any row
            // can be recycled for any message.
            return new ChatViewHolder(new LinearLayout(parent.Context));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var message = ChatDataContext.Messages[position];
            var row = (LinearLayout)holder.ItemView;

            // A recycled row still holds the previous message's views; clearing first stops them
            // piling up and also discards the old choices along with their click handlers.
            row.RemoveAllViews();
            row.SetGravity(message.isUserMessage ? GravityFlags.End : GravityFlags.Start);

            if (message.IsTypingIdentifier)
            {
                AddText(row, message.Text + "...");
            }
            else if (ChatMessageHelper.IsChatReasonsMessage(message))
            {
                // Reason lists always show this fixed prompt; message.Text is not used for them.
                AddText(row, ChatTextConstants.HowCanWeHelpTodayMessage);
                AddChoices(row, message, message.ChatReasons.ChatReason.Select(r => r.Reason));
            }
            else if (ChatMessageHelper.IsNearestStoresMessage(message))
            {
                AddText(row, message.Text);
                AddChoices(row, message, message.action.NearestStores.Stores);
            }
            else if (ChatMessageHelper.IsOrderListMessage(message))
            {
                AddText(row, message.Text);
                AddChoices(row, message, message.action.OrderList.Select(o => o.OrderNumber + " " + o.OrderDate));
            }
            else if (ChatMessageHelper.IsPillsMessage(message))
            {
                AddText(row, message.Text);
                AddChoices(row, message, message.action.pillButtons.Select(p => p.text));
            }
            else if (ChatMessageHelper.IsOptionMessage(message))
            {
                AddText(row, message.Text);
                AddChoices(row, message, message.action.options);
            }
            else
            {
                AddText(row, message.Text);
            }
        }

        static void AddText(LinearLayout row, string text)
        {
            // Null or empty text adds no view, so a question with no text shows only its choices.
            if (!string.IsNullOrEmpty(text))
                row.AddView(new TextView(row.Context) { Text = ChatMessageHelper.StringHtmlRemoval(text) });
        }

        static void AddChoices(LinearLayout row, BotMessage question, IEnumerable<string> choices)
        {
            foreach (var choice in choices)
            {
                var choiceView = new TextView(row.Context) { Text = choice };
                // Whether a choice can be tapped is fixed when the row is bound, so a later
                // confirmation shows only after the row is bound again.
                if (!question.SelectionConfirmed)
                    choiceView.Click += async (sender, e) => await ChatDataContext.SelectOptionAsync(question, choice);
                row.AddView(choiceView);
            }
        }

        class ChatViewHolder : RecyclerView.ViewHolder
        {
            public ChatViewHolder(View itemView) : base(itemView)
            {
            }
        }
    }
}
