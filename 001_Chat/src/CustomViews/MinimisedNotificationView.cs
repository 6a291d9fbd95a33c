using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Chat.Interfaces;

namespace Chat.CustomViews
{
    /// <summary>
    /// Banner that stays hidden until the chat is minimised; a tap raises startChatAction so the host can
    /// reopen the chat screen.
    /// </summary>
    public class MinimisedNotificationView : LinearLayout, INotificationView
    {
        public Action startChatAction;

        public MinimisedNotificationView(Context context) : base(context)
        {
            Visibility = ViewStates.Gone;
            AddView(new TextView(context) { Text = "Chat minimised, tap to return to your chat" });
            Click += (sender, e) => startChatAction?.Invoke();
        }

        public void Show()
        {
            Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            Visibility = ViewStates.Gone;
        }
    }
}
