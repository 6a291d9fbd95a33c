// Stand-in for the Android support libraries of Xamarin.Android that the chat library uses: the v4 fragment with
// its lifecycle, activity and manager (transactions and back stack run on the activity's main thread), and the v7
// RecyclerView, which builds and binds a row for every item of its adapter each time the data changes.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// A transaction records its add and remove steps, plus undo steps in reverse order for adds
    /// only. Commit posts the transaction to the activity, where FragmentManager runs it and, if
    /// asked, pushes it on the stack that PopBackStack undoes. Adding a fragment attaches it,
    /// inflates it and resumes it inside the container found by id.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public View View { get; internal set; }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }
    }

    public class FragmentActivity : Activity
    {
        View contentView;

        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        public void SetContentView(View view)
        {
            contentView = view;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return contentView?.FindViewById<T>(id);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly Dictionary<Fragment, ViewGroup> added = new Dictionary<Fragment, ViewGroup>();
        readonly Stack<FragmentTransaction> backStack = new Stack<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public void PopBackStack()
        {
            activity.Post(() =>
            {
                if (backStack.Count > 0)
                    backStack.Pop().Undo();
            });
        }

        internal void Commit(FragmentTransaction transaction, bool toBackStack)
        {
            activity.Post(() =>
            {
                transaction.Do();
                if (toBackStack)
                    backStack.Push(transaction);
            });
        }

        /// <summary>Attaches the fragment, puts its view in the container and starts and resumes it.</summary>
        internal void Add(int containerViewId, Fragment fragment)
        {
            var container = activity.FindViewById<ViewGroup>(containerViewId);
            fragment.Activity = activity;
            fragment.FragmentManager = this;
            fragment.OnAttach(activity);
            fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            if (fragment.View != null)
                container.AddView(fragment.View);
            added[fragment] = container;
            fragment.OnStart();
            fragment.OnResume();
        }

        /// <summary>Pauses the fragment, takes its view away and detaches it from the activity; nothing happens if it is not added.</summary>
        internal void Remove(Fragment fragment)
        {
            if (!added.Remove(fragment, out var container))
                return;
            fragment.OnPause();
            container.RemoveView(fragment.View);
            fragment.OnDetach();
            fragment.Activity = null;
            fragment.FragmentManager = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> work = new List<Action>();
        readonly List<Action> undo = new List<Action>();
        bool toBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            work.Add(() => manager.Add(containerViewId, fragment));
            undo.Insert(0, () => manager.Remove(fragment));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            // A removal records no undo step, so popping the back stack never puts a removed
            // fragment back, unlike Android, which reverses every operation.
            work.Add(() => manager.Remove(fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            toBackStack = true;
            return this;
        }

        public int Commit()
        {
            manager.Commit(this, toBackStack);
            // Always 0 here; Android returns the back stack entry id after AddToBackStack, and a
            // negative number otherwise.
            return 0;
        }

        public int CommitAllowingStateLoss()
        {
            return Commit();
        }

        internal void Do()
        {
            work.ForEach(w => w());
        }

        internal void Undo()
        {
            undo.ForEach(u => u());
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;

        public RecyclerView(Context context) : base(context)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            // A null adapter throws here, while Android accepts it; unlike Android, every row is
            // created and bound at once, with no reuse of holders.
            this.adapter = adapter;
            adapter.RecyclerView = this;
            BindRows();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void ScrollToPosition(int position)
        {
        }

        public void SmoothScrollToPosition(int position)
        {
        }

        void BindRows()
        {
            RemoveAllViews();
            for (int position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged()
            {
                RecyclerView?.BindRows();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }
}
