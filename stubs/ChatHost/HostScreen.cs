// Stand-in for the host app's screen: an activity holding the minimised banner and the chat fragment's container,
// drawn as text lines after each turn of the main thread (the spinner, the chat list, the dialog, the banner).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Chat;
using Chat.CustomViews;
using Next.Droid.Platform.Controls;

namespace ChatHost
{
    /// <summary>
    /// The constructor nests the banner container and the fragment container (id 1) under one root,
    /// runs Draw on the activity's Idle event and remembers each dialog that is shown. Then, on the
    /// main thread, it registers the banner and opens the chat as a fragment added to the back
    /// stack. Type turns a line into a click on a dialog button, the banner, the close or send
    /// control, or the Nth clickable view of the last row with choices, or else into a back stack
    /// pop. Draw compares the rows with the last drawing and writes only those after the first
    /// difference.
    /// </summary>
    public class HostScreen : IDisposable
    {
        const int FragmentContainerId = 1;
        readonly FragmentActivity activity = new FragmentActivity();
        readonly LinearLayout bannerContainer;
        readonly LinearLayout fragmentContainer;
        readonly string hubUrl;
        readonly string offlineMessage;
        readonly Action<string> write;
        List<string> rows = new List<string>();
        AlertDialog dialog;
        bool screenShown, spinnerShown, bannerShown, dialogDrawn;

        public HostScreen(string hubUrl, string offlineMessage, Action<string> write)
        {
            this.hubUrl = hubUrl;
            this.offlineMessage = offlineMessage;
            this.write = write;
            bannerContainer = new LinearLayout(activity);
            fragmentContainer = new LinearLayout(activity) { Id = FragmentContainerId };
            var root = new LinearLayout(activity);
            root.AddView(bannerContainer);
            root.AddView(fragmentContainer);
            activity.SetContentView(root);
            activity.Idle += (sender, e) => Draw();
            Dialog.Shown += OnDialogShown;

            activity.RunOnUiThread(() =>
            {
                ChatService.context = activity;
                ChatService.SetMinimizedNotificationView(bannerContainer, () =>
                {
                    write("[app] banner tapped: opening the chat");
                    OpenChat();
                });
                OpenChat();
            });
        }

        void OpenChat()
        {
            Action<Fragment> show = fragment => activity.SupportFragmentManager.BeginTransaction().Add(FragmentContainerId, fragment).AddToBackStack(null).Commit();
            ChatService.StartChat(show, hubUrl, offlineMessage);
        }

        void OnDialogShown(object sender, EventArgs e)
        {
            dialog = (AlertDialog)sender;
            dialogDrawn = false;
        }

        /// <summary>Does what the user's line asks, on the main thread.</summary>
        public void Type(string line)
        {
            activity.RunOnUiThread(() =>
            {
                var chat = fragmentContainer.ChildCount > 0 ? fragmentContainer.GetChildAt(0) : null;
                var buttons = new[] { DialogButtonType.Negative, DialogButtonType.Positive }.Select(b => dialog?.GetButton((int)b)).Where(b => b != null).ToList();
                if (dialog != null && dialog.IsShowing)
                    buttons.Where((b, i) => line == (i + 1).ToString() || string.Equals(line, b.Text, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.PerformClick();
                else if (line == "/tap")
                {
                    if (bannerShown)
                        bannerContainer.GetChildAt(0).PerformClick();
                }
                else if (line == "/back")
                    activity.SupportFragmentManager.PopBackStack();
                else if (chat == null)
                    write("[app] no chat screen");
                else if (line == "/close")
                    chat.FindViewById<TextView>(Resource.Id.closeButton).PerformClick();
                else if (line.StartsWith("/pick "))
                    Choices(chat).LastOrDefault()?.ElementAtOrDefault(int.Parse(line.Substring(6)) - 1)?.PerformClick();
                else
                {
                    chat.FindViewById<EditText>(Resource.Id.chatTextEntryBox).Text = line;
                    chat.FindViewById<ImageView>(Resource.Id.chatSendBackground).PerformClick();
                }
            });
        }

        static IEnumerable<List<View>> Choices(View chat)
        {
            var list = chat.FindViewById<RecyclerView>(Resource.Id.chatRecyclerView);
            return Enumerable.Range(0, list.ChildCount).Select(i => (ViewGroup)list.GetChildAt(i))
                .Select(row => Enumerable.Range(0, row.ChildCount).Select(row.GetChildAt).Where(v => v.HasOnClickListeners).ToList())
                .Where(choices => choices.Count > 0);
        }

        /// <summary>Writes what changed on the screen since the last drawing.</summary>
        void Draw()
        {
            var chat = fragmentContainer.ChildCount > 0 ? fragmentContainer.GetChildAt(0) : null;
            if (chat != null != screenShown)
                write((screenShown = chat != null) ? "[app] chat screen shown" : "[app] chat screen closed");

            var spinner = chat != null && VisibleViews(chat).Any(v => v is NextLoadingSpinner);
            if (spinner != spinnerShown)
                write((spinnerShown = spinner) ? "[spinner] Loading..." : "[spinner] gone");

            var newRows = chat == null ? new List<string>() : Rows(chat.FindViewById<RecyclerView>(Resource.Id.chatRecyclerView));
            var same = rows.Zip(newRows, (a, b) => a == b).TakeWhile(s => s).Count();
            foreach (var row in newRows.Skip(same))
                write(row);
            rows = newRows;

            if (dialog != null && dialog.IsShowing && !dialogDrawn)
            {
                dialogDrawn = true;
                write("[dialog] " + dialog.Message + "  1) " + dialog.GetButton((int)DialogButtonType.Negative).Text + "  2) " + dialog.GetButton((int)DialogButtonType.Positive).Text);
            }

            var banner = bannerContainer.ChildCount > 0 && bannerContainer.GetChildAt(0).Visibility == ViewStates.Visible;
            if (banner != bannerShown)
                write((bannerShown = banner) ? "[banner] " + string.Join(" ", Texts((MinimisedNotificationView)bannerContainer.GetChildAt(0))) : "[banner] gone");
        }

        static List<string> Rows(RecyclerView list)
        {
            var rows = new List<string>();
            for (int i = 0; i < list.ChildCount; i++)
            {
                var row = (LinearLayout)list.GetChildAt(i);
                var views = Enumerable.Range(0, row.ChildCount).Select(row.GetChildAt).OfType<TextView>().ToList();
                var choice = 0;
                var lines = views.Select(v => v.HasOnClickListeners ? "    " + ++choice + ") " + v.Text : views.IndexOf(v) > 0 ? "    - " + v.Text : v.Text);
                rows.Add((row.Gravity == GravityFlags.End ? "  you> " : "chat> ") + string.Join(Environment.NewLine, lines));
            }
            return rows;
        }

        static IEnumerable<View> VisibleViews(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in VisibleViews(group.GetChildAt(i)))
                        yield return child;
        }

        static IEnumerable<string> Texts(View view)
        {
            return VisibleViews(view).OfType<TextView>().Select(t => t.Text);
        }

        public void Dispose()
        {
            Dialog.Shown -= OnDialogShown;
        }
    }
}
