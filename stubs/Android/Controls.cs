// Stand-ins for three closed components the chat library calls: Microsoft.AppCenter.Analytics (events are written to
// the error stream instead of the App Center service), Akamai mPulse's MPulseBase (actions are timed and written to
// the error stream instead of being beaconed) and the Next.Droid NextLoadingSpinner control (a RelativeLayout holding
// a "Loading..." text in place of the animation).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Content;
using Android.Widget;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("analytics: " + name + string.Concat((properties ?? new Dictionary<string, string>()).Select(p => " " + p.Key + p.Value)));
        }
    }
}

namespace Com.Akamai.Mpulse.Core
{
    public class MPulseBase
    {
        static readonly MPulseBase instance = new MPulseBase();
        readonly Stopwatch watch = new Stopwatch();
        string action;

        public static MPulseBase SharedInstance()
        {
            return instance;
        }

        public string ViewGroup { get; set; }

        public void StartAction(string name)
        {
            action = name;
            watch.Restart();
        }

        public void StopAction()
        {
            if (action != null)
                Console.Error.WriteLine("mpulse: " + ViewGroup + ": " + action + " " + watch.ElapsedMilliseconds + " ms");
            action = null;
        }
    }
}

namespace Next.Droid.Platform.Controls
{
    public class NextLoadingSpinner : RelativeLayout
    {
        public NextLoadingSpinner(Context context) : base(context)
        {
        }

        /// <summary>Starts the animation: here the spinner shows its text.</summary>
        public void ForceAnimation()
        {
            if (ChildCount == 0)
                AddView(new TextView(Context) { Text = "Loading..." });
        }
    }
}
