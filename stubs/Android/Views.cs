// Stand-in for Android.Views and Android.Views.InputMethods of Xamarin.Android: a tree of plain view objects with
// ids, visibility and click listeners, and an inflater that builds that tree from a library's layout XML
// (embedded as "layout/<name>.xml", ids and layouts taken from the library's Resource class). Nothing is drawn:
// a host program reads the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// Lookup by id walks the tree depth first, and a group checks itself before its children in
    /// order. AddView refuses a child that already has a parent. Inflate finds the layout's id by
    /// reflection and then builds the views element by element.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Start = 8388611, End = 8388613 }

    public class View : Java.Lang.Object
    {
        IOnClickListener clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        /// <summary>
        /// Gives the .NET type name, such as Android.Views.View, where Android gives the Java class
        /// name.
        /// </summary>
        public string AccessibilityClassName => GetType().FullName;
        /// <summary>
        /// Never null here, while Android gives null for a view that is not attached to a window.
        /// </summary>
        public object WindowToken => this;

        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener listener)
        {
            clickListener = listener;
        }

        public bool HasOnClickListeners => clickListener != null || Click != null;

        public bool PerformClick()
        {
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return HasOnClickListeners;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Find(id) as T;
        }

        internal virtual View Find(int id)
        {
            return Id == id ? this : null;
        }

        public void ClearAnimation()
        {
        }

        public void BringToFront()
        {
            Parent?.MoveToEnd(this);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            /// <summary>
            /// Width and height are dropped in this stub; Android keeps them in Width and Height.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return children[index];
        }

        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            children.Add(child);
        }

        public void AddView(View child, LayoutParams parameters)
        {
            AddView(child);
            child.LayoutParameters = parameters;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        internal void MoveToEnd(View child)
        {
            if (children.Remove(child))
                children.Add(child);
        }

        internal override View Find(int id)
        {
            return base.Find(id) ?? children.ToList().Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>
        /// Finds the layout's name in a loaded assembly's Resource.Layout class and builds the views of that
        /// assembly's embedded "layout/name.xml". Knows the id, text and visibility attributes.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("layout/"))))
            {
                var resourceClass = assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
                var layout = resourceClass?.GetNestedType("Layout").GetFields().FirstOrDefault(f => Equals(f.GetValue(null), resource));
                if (layout == null)
                    continue;

                using var stream = assembly.GetManifestResourceStream("layout/" + layout.Name + ".xml");
                var view = Build(XElement.Load(stream), resourceClass.GetNestedType("Id"));
                // When attachToRoot is true, Android returns root rather than the inflated view,
                // and it ignores attachToRoot when root is null, a case where this stub throws.
                if (attachToRoot)
                    root.AddView(view);
                return view;
            }

            throw new InvalidOperationException("No layout with id " + resource);
        }

        View Build(XElement element, Type ids)
        {
            var name = element.Name.LocalName;
            var fullName = name.Contains('.') ? name : name == "View" ? "Android.Views.View" : "Android.Widget." + name;
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false, true)).First(t => t != null);
            var view = (View)Activator.CreateInstance(type, context);

            var id = (string)element.Attribute(XName.Get("id", AndroidNs));
            if (id != null)
                view.Id = (int)ids.GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            var text = (string)element.Attribute(XName.Get("text", AndroidNs));
            if (text != null && view is Android.Widget.TextView textView)
                textView.Text = text;
            var visibility = (string)element.Attribute(XName.Get("visibility", AndroidNs));
            if (visibility != null)
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);

            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child, ids));
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Go = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(object windowToken, int flags)
        {
            return windowToken != null;
        }
    }
}
