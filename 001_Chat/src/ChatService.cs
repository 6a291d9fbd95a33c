/*
 * Sets up the chat screen from caller-supplied objects, using shared static state. StartChat saves
 * the hub URL and offline text into ChatDataContext, records the device platform, and passes a new
 * ChatFragment to the caller's callback. SetMinimizedNotificationView builds a
 * MinimisedNotificationView from the static context field, wires its tap to the given callback and
 * adds it to the caller's layout. Set context before calling it, because the view is created from
 * that field. Arguments of an unexpected type are ignored without error.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Chat.Fragments;
using Chat.CustomViews;
using Android.Support.V4.App;
using Java.Lang;
using Xamarin.Essentials;

namespace Chat {
    public static class ChatService {
        public static Chat.Interfaces.INotificationView MinimisedChatWindowView;
        public static Fragments.ChatFragment CurrentChatFragment { get; set; }
        public static MinimisedNotificationView NotificationviewContainer { get; set; }
        private static LinearLayout minimisedView;
        public static Android.Content.Context context;

        /// <summary>
        /// Only an Action taking a support Fragment gets the new ChatFragment; any other renderHost
        /// type does nothing beyond recording the platform.
        /// </summary>
        private static void Start<T>(T renderHost) {
            ChatDataContext.MobileAppDeviceType = DeviceInfo.Platform.ToString();


            if (renderHost is System.Action<Android.Support.V4.App.Fragment> fragmentHost) {
                fragmentHost(new Chat.Fragments.ChatFragment());
            }
        }

        /// <summary>
        /// Any container that is not a LinearLayout is ignored. Each successful call adds another
        /// view and replaces NotificationviewContainer, so calling twice leaves two views in the
        /// layout.
        /// </summary>
        private static void SetMinimizednotificationView<T>(T minimizedViewContainer, System.Action tapCallback) {
            if (minimizedViewContainer is LinearLayout linearLayout) {
                minimisedView = linearLayout;
                NotificationviewContainer = new MinimisedNotificationView(context);
                NotificationviewContainer.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                NotificationviewContainer.startChatAction += tapCallback;
                minimisedView.AddView(NotificationviewContainer);
            }
        }

        public static void StartChat<T>(T renderHost, string hubConnectionUrl, string offlineMessage) {
            // A null or empty offlineMessage falls back to ChatOfflineText.
            Chat.ChatDataContext.offlineMessage = string.IsNullOrEmpty(offlineMessage) ? ChatTextConstants.ChatOfflineText : offlineMessage;
            Chat.ChatDataContext.hubConnectionUrl = hubConnectionUrl;

            Start(renderHost);
        }

        public static void SetMinimizedNotificationView<T>(T minimizedViewContainer, System.Action tapCallback) {
            SetMinimizednotificationView(minimizedViewContainer, tapCallback);
        }
    }
}
