// Stand-in for the Java.Lang and Android.OS / Android.Runtime / Android.Content types of Xamarin.Android that the
// chat library uses: plain .NET objects, no Java VM behind them.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Marks a member as bound to Java; nothing reads it here.</summary>
    public class RegisterAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual object GetSystemService(string name)
        {
            return name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
