// Stand-in for the Android.Widget views of Xamarin.Android that the chat library uses: text, edit box, image,
// button and the two layouts, as plain objects a host program reads and presses.
using System;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>What the keyboard's action key does: raises EditorAction.</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            // Only raises EditorAction here: Handled is never read, and Android's own fallback
            // when no listener handles the action, such as moving focus on Next, does not happen
            // in this stub.
            EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public GravityFlags Gravity { get; private set; } = GravityFlags.Start;

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }
}
