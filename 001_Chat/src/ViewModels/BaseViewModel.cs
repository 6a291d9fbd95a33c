/*
 * Base for view models that raises property-change notifications and also runs per-property
 * callbacks registered through WatchProperty. Setters call RaiseAndUpdate, which assigns the field
 * and then calls Raise; Raise notifies PropertyChanged subscribers first and then invokes the
 * watchers stored under that property name. Registration, removal and lookup of watchers all go
 * through one list guarded by a single lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Chat.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        readonly List<KeyValuePair<string, List<Action>>> propertyWatchers = new List<KeyValuePair<string, List<Action>>>();
        protected const string recentImageSearchesKey = "recentImageSearches";

        object propertyWatchersLock = new object(); 

        bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // IsNotBusy is computed from IsBusy and has no setter, so its change must be
                // raised here by name.
                RaiseAndUpdate(ref isBusy, value); Raise("IsNotBusy");
            }
        }

        public bool IsNotBusy => !IsBusy;

        protected void RaiseAndUpdate<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The field is assigned and the notification raised even when the new value equals the
            // old one.
            field = value;
            Raise(propertyName);
        }

        public string ScreenName { get; set; } 

        public event PropertyChangedEventHandler PropertyChanged; 

        protected void Raise(string propertyName)
        {
            if (!String.IsNullOrEmpty(propertyName) && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            // Watchers are copied to an array inside the lock and run outside it, so a callback
            // may call WatchProperty or UnwatchProperty without altering the list being run, and
            // the lock is not held during callbacks.
            Action[] ActionsToInvoke = null;
            lock (propertyWatchersLock)
            {
                var p = propertyWatchers.FirstOrDefault(pw => pw.Key == propertyName);
                // FirstOrDefault returns a pair with null Key and Value when no entry matches,
                // which this comparison detects.
                if (!p.Equals(default(KeyValuePair<string, List<Action>>)))
                {
                    ActionsToInvoke = p.Value.ToArray();
                }
            }

            if (ActionsToInvoke != null && ActionsToInvoke.Length > 0)
            {
                foreach (Action a in ActionsToInvoke)
                {
                    a();
                }
            }
        }
        
        public void WatchProperty(string propertyName, Action action)
        {
            lock (propertyWatchersLock)
            {
                // Only one entry exists per property name; adding the same action twice makes it
                // run twice per Raise.
                if (propertyWatchers.All(pw => pw.Key != propertyName))
                {
                    propertyWatchers.Add(new KeyValuePair<string, List<Action>>(propertyName, new List<Action>()));
                }
                var propertyActions = propertyWatchers.First(pw => pw.Key == propertyName); 

                propertyActions.Value.Add(action);
            }
        }
   
        public void UnwatchProperty(string propertyName, Action action)
        {
            lock (propertyWatchersLock)
            {
                if (propertyWatchers.Any(kvp => kvp.Key == propertyName))
                {
                    // Every registration equal to the action is removed; the name's entry stays,
                    // possibly with an empty list.
                    propertyWatchers.First(a => a.Key == propertyName).Value.RemoveAll(a => action == a);
                }
            }
        }
   
        public void ClearWatchers()
        {
            lock (propertyWatchersLock)
            {
                propertyWatchers.Clear();
            }
        } 

        public virtual Task InitAsync()
        {
            return Task.CompletedTask;
        }
        public virtual Task PrepareForRecycle()
        {
            return Task.CompletedTask;
        }
        public virtual Task PrepareForReUse()
        {
            return Task.CompletedTask;
        }
    }
}
