/*
 * Runs the live chat screen. OnCreateView binds the views and attaches a ChatAdapter to the
 * recycler. OnStart registers ChatStatusChange and starts ChatDataContext. OnResume shows a
 * loading overlay and subscribes to message and input events, and OnPause undoes both. Connection
 * states then show or hide the overlay, and new messages refresh and scroll the list. Text goes to
 * ChatDataContext from the keyboard's Go action or the send button, and the close button offers to
 * end or minimise the chat.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Chat.Adapters;
using Chat.Models;
using Com.Akamai.Mpulse.Core;
using Microsoft.AppCenter.Analytics;
using Microsoft.AspNet.SignalR.Client;
using Next.Droid.Platform.Controls;
using Xamarin.Essentials;
using Exception = System.Exception;
using Console = System.Console;
using AlertDialog = Android.App.AlertDialog;
using Dialog = Android.App.Dialog;

namespace Chat.Fragments
{
    public class ChatFragment : Fragment, View.IOnClickListener
    {
        RecyclerView chatRecyclerView;
        ChatAdapter chatAdapter;
        TextView closeButton;
        ImageView sendMessageButton;
        EditText inputTextBox;
        /// <summary>
        /// Set in OnAttach and cleared in OnDetach; ShowCloseAlert builds its dialog from it, so
        /// the alert needs the fragment to be attached.
        /// </summary>
        Context currentContext;
        /// <summary>
        /// Typed as RelativeLayout but may hold a NextLoadingSpinner created in ShowLoadingSpinner;
        /// HideLoadingSpinner sets it to null so the next show builds a fresh one.
        /// </summary>
        RelativeLayout nextLoadingSpinner;
        LinearLayout contentView;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            currentContext = context;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            currentContext = null;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.chat_screen, container, false);

            // Any failure is logged and sent to App Center, and the view is still returned, so
            // later lifecycle methods may meet null fields.
            try
            {
                chatRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.chatRecyclerView);
                closeButton = view.FindViewById<TextView>(Resource.Id.closeButton);
                sendMessageButton = view.FindViewById<ImageView>(Resource.Id.chatSendBackground);
                inputTextBox = view.FindViewById<EditText>(Resource.Id.chatTextEntryBox);
                nextLoadingSpinner = view.FindViewById<RelativeLayout>(Resource.Id.none);
                contentView = view.FindViewById<LinearLayout>(Resource.Id.contentView);
                SetUpRecyclerView();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                const string eventName = "Error: ChatFragment - OnCreateView()";
                var propertyDictionary = new Dictionary<string, string> { { "Chat View: ", view.AccessibilityClassName }, { "Error Message: ", e.Message } };

                Analytics.TrackEvent(eventName, propertyDictionary);
            }

            return view;
        }

        private void HandleEnterClick(object sender, TextView.EditorActionEventArgs e)
        {
            // Other IME actions stay unhandled and take the default path; only Go is consumed.
            e.Handled = false;

            if (e.ActionId == ImeAction.Go)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
#pragma warning restore CS0618 // Type or member is obsolete
                {
                    // In landscape the keyboard is hidden before sending, while the input still
                    // has focus.
                    DismissKeyboard();
                }

                SendMessage();

                e.Handled = true;
            }
        }

        void SetUpRecyclerView()
        {
            chatAdapter = new ChatAdapter();

            chatRecyclerView?.SetAdapter(chatAdapter);
            chatRecyclerView?.SetLayoutManager(new LinearLayoutManager(Context));
        }

        /// <summary>
        /// Raised by the message collection, possibly off the UI thread, so all view work is posted
        /// to the UI thread. Hiding contentView removes the loading overlay once messages arrive.
        /// The scroll target is Count - 1, so with 5 messages it is position 4, and a null list
        /// gives 0. ReadAllMessages runs on the calling thread and can finish before the posted UI
        /// work.
        /// </summary>
        private void UpdateRecyclerView(object sender, NotifyCollectionChangedEventArgs e)
        {
            Activity?.RunOnUiThread(() =>
            {
                contentView.Visibility = ViewStates.Gone;
                chatAdapter?.NotifyDataSetChanged();
                // Scrolls to the newest message.
                chatRecyclerView?.SmoothScrollToPosition(ChatDataContext.Messages?.Count - 1 ?? 0);
            });

            if (ChatDataContext.Messages != null)
                ChatDataContext.ReadAllMessages();
        }

        void DismissKeyboard()
        {
            InputMethodManager inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            if (inputMethodManager != null && Activity?.CurrentFocus?.WindowToken != null)
            {
                inputMethodManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
            }
        }

        /// <summary>
        /// The status callback is assigned before InitializeAsync so that state changes during
        /// start-up already reach ChatStatusChange. Because the method is async void, the try
        /// covers the awaited call so its errors are logged instead of escaping.
        /// </summary>
        public async override void OnStart()
        {
            base.OnStart();
            try
            {
                ChatDataContext.ChatStatusUpdate = ChatStatusChange;

                await ChatDataContext.InitializeAsync("Android");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                const string eventName = "Error: ChatFragment - OnStart()";
                var propertyDictionary = new Dictionary<string, string> { { "Error Message: ", ex.Message } };

                Analytics.TrackEvent(eventName, propertyDictionary);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // The mPulse action started here is stopped in ChatStatusChange when the connection
            // reaches Connected.
            MPulseBase.SharedInstance().ViewGroup = "Android - Chat";
            MPulseBase.SharedInstance().StartAction("Android - Chat Fragment Started");

            ShowLoadingSpinner();

            // This dereferences ChatDataContext.Messages and the bound views, so those must be
            // non-null by the time the fragment resumes.
            SetEventHandlers();

            // Jumps without animation to the last message, using the same Count - 1 rule as
            // UpdateRecyclerView.
            chatRecyclerView.ScrollToPosition(ChatDataContext.Messages?.Count - 1 ?? 0);
        }

        public override void OnPause()
        {
            base.OnPause();
            HideLoadingSpinner();

            // This mirrors SetEventHandlers. Without it, each resume would add UpdateRecyclerView
            // and HandleEnterClick again and they would run several times per event.
            RemoveEventHandlers();

            DismissKeyboard();
        }

        void SetEventHandlers()
        {
            ChatDataContext.Messages.CollectionChanged += UpdateRecyclerView;
            inputTextBox.EditorAction += HandleEnterClick;
            sendMessageButton.SetOnClickListener(this);
            closeButton.SetOnClickListener(this);
        }

        void RemoveEventHandlers()
        {
            ChatDataContext.Messages.CollectionChanged -= UpdateRecyclerView;
            inputTextBox.EditorAction -= HandleEnterClick;
            sendMessageButton.SetOnClickListener(null);
            closeButton.SetOnClickListener(null);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The views, adapter and context are released only on an explicit dispose, after the
            // base class has disposed.
            if (disposing)
            {
                chatAdapter?.Dispose();
                chatRecyclerView?.Dispose();
                closeButton?.Dispose();
                sendMessageButton?.Dispose();
                inputTextBox?.Dispose();
                currentContext?.Dispose();
                nextLoadingSpinner?.Dispose();
                contentView?.Dispose();
            }
        }

        public void ChatStatusChange(StateChange state)
        {
            // Connecting and Reconnecting show the overlay, Connected ends the mPulse action and
            // hides it, and Disconnected hides it. Any other state is ignored.
            switch (state.NewState)
            {
                case ConnectionState.Connecting:
                case ConnectionState.Reconnecting:
                    ShowLoadingSpinner();
                    break;

                case ConnectionState.Connected:
                    MPulseBase.SharedInstance().StopAction();
                    HideLoadingSpinner();
                    break;

                case ConnectionState.Disconnected:
                    HideLoadingSpinner();
                    break;
            }
        }

        private void ShowLoadingSpinner()
        {
            // The spinner is created lazily, and only when contentView exists and has a Context to
            // build it with.
            if (nextLoadingSpinner == null && contentView?.Context != null)
            {
                nextLoadingSpinner = new NextLoadingSpinner(contentView?.Context);
            }

            Activity?.RunOnUiThread(() =>
            {
                if (contentView != null && nextLoadingSpinner != null)
                {
                    contentView.Visibility = ViewStates.Visible;
                    (nextLoadingSpinner as NextLoadingSpinner)?.ForceAnimation();
                    LinearLayout.LayoutParams parameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                    try
                    {
                        // AddView can throw, for example when the spinner is still attached from
                        // an earlier show such as a Reconnecting after Connecting. The error is
                        // logged and tracked, and the method goes on.
                        contentView?.AddView(nextLoadingSpinner, parameters);
                    }
                    catch (Java.Lang.Exception e)
                    {
                        Console.WriteLine(e);

                        const string eventName = "Error: ChatFragment - ShowLoadingSpinner()";
                        var propertyDictionary = new Dictionary<string, string> { { "Error Message: ", e.Message } };

                        Analytics.TrackEvent(eventName, propertyDictionary);
                    }

                    // Raises the overlay above the message list.
                    contentView?.BringToFront();
                }
            });
        }

        private void HideLoadingSpinner()
        {
            if (nextLoadingSpinner != null)
            {
                Activity?.RunOnUiThread(() =>
                {
                    if (contentView != null)
                    {
                        contentView.RemoveView(nextLoadingSpinner);
                        contentView.ClearAnimation();
                        // Clearing the field makes the next ShowLoadingSpinner create a new
                        // spinner instead of re-adding this one.
                        nextLoadingSpinner = null;
                        contentView.Visibility = ViewStates.Gone;
                    }
                });
            }
        }

        private async void SendMessage()
        {
            // The text is read and the box cleared before the await, so the input empties at once;
            // the text is passed on as is, even when empty.
            var inputBoxText = inputTextBox.Text;

            inputTextBox.Text = string.Empty;

            await ChatDataContext.SubmitTextMessageAsync(inputBoxText);
        }

        public void ShowCloseAlert()
        {
            DismissKeyboard();

            // Uses the attached context, so this must run between OnAttach and OnDetach.
            AlertDialog.Builder builder = new AlertDialog.Builder(currentContext);
            builder.SetMessage(ChatTextConstants.CloseLiveChatString);
            builder.SetNegativeButton(ChatTextConstants.EndChatAlertPopUpString, async (senderAlert, args) =>
            {
                ChatDataContext.IsMinimised = false;
                await ChatDataContext.CloseViewAsync();
                FragmentManager?.PopBackStack();
                // After awaiting CloseViewAsync, the fragment is popped and explicitly removed.
                // CommitAllowingStateLoss lets the removal go through even if the activity has
                // already saved its state.
                FragmentManager?.BeginTransaction()?.Remove(this)?.CommitAllowingStateLoss();
            });

            builder.SetPositiveButton(ChatTextConstants.MinimiseAlertPopUpString, (senderAlert, args) =>
            {
                ChatDataContext.IsMinimised = true;
                ChatDataContext.MinimizeView();
                // Minimising only pops the back stack and sets the flag; the fragment is not
                // explicitly removed as it is when the chat ends.
                FragmentManager?.PopBackStack();
            });

            Dialog dialog = builder.Create();
            dialog.Show();
        }

        public void OnClick(View v)
        {
            // Both buttons share this listener, so the clicked view's id chooses the action.
            if (v.Id == Resource.Id.closeButton)
            {
                ShowCloseAlert();
            }
            else if (v.Id == Resource.Id.chatSendBackground)
            {
                SendMessage();
            }
        }
    }
}
