// Stand-in for Android.App of Xamarin.Android: an activity whose main thread is a queue of work with a
// SynchronizationContext (so awaits in fragment code come back to it, as on a device), and the alert dialog.
// Shown dialogs and an idle main thread are announced through events, so a host program can draw them as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : Context
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread mainThread;

        public Activity()
        {
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mainThread.Start();
        }

        /// <summary>Raised on the main thread each time its queue runs empty.</summary>
        public event EventHandler Idle;

        public View CurrentFocus { get; set; }

        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == mainThread)
                action();
            else
                Post(action);
        }

        /// <summary>Queues work for the main thread, as a Handler bound to the main looper does.</summary>
        public void Post(Action action)
        {
            queue.Add(action);
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }

                if (queue.Count == 0)
                    Idle?.Invoke(this, EventArgs.Empty);
            }
        }

        class MainThreadContext : SynchronizationContext
        {
            readonly Activity activity;

            public MainThreadContext(Activity activity)
            {
                this.activity = activity;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                activity.Post(() => d(state));
            }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        /// <summary>Raised when any dialog is shown, for the host that draws the screen.</summary>
        public static event EventHandler Shown;

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            Shown?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            IsShowing = false;
        }
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        public string Message { get; private set; }

        public Button GetButton(int whichButton)
        {
            return buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        public class Builder
        {
            readonly Context context;
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton((int)DialogButtonType.Positive, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton((int)DialogButtonType.Negative, text, handler);
            }

            Builder SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                var button = new Button(context) { Text = text };
                button.Click += (sender, e) =>
                {
                    dialog.Dismiss();
                    handler(dialog, new DialogClickEventArgs(which));
                };
                dialog.buttons[which] = button;
                return this;
            }

            public AlertDialog Create()
            {
                return dialog;
            }
        }
    }
}

namespace Android.Content
{
    public enum DialogButtonType { Positive = -1, Negative = -2 }
}
