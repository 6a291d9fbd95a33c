// Stand-in for the phone that hosts the chat app: starts App on the stand-in platform as a phone would,
// and shows the current page in the terminal. Usage: FormsHost [relay address, ws://localhost:5083 if none].
// Type "N text" to put text in entry N, "N" to press button N, "back" for the back button, "quit" to end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace FormsHost
{
    /// <summary>
    /// Main reads commands on its own thread and redraws after each one. Changed, hooked once to
    /// labels, buttons and observable item sources, schedules a redraw 100 ms later on a timer, and
    /// the lock keeps the two kinds of drawing apart. Each drawing raises Disappearing and
    /// Appearing when the topmost page changes. It also renumbers entries and buttons in page
    /// order, so a command's number refers to the latest drawing.
    /// </summary>
    static class Program
    {
        static readonly object screen = new object();
        static Application app;
        static Page shown;
        static List<View> controls = new List<View>();
        static Timer redraw;

        static void Main(string[] args)
        {
            Platform.Init();
            chat.SessionPage.Server = args.Length > 0 ? args[0] : "ws://localhost:5083";
            app = new chat.App();
            app.SendStart();
            redraw = new Timer(_ => Draw());
            Draw();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Run(line.Trim());
                Draw();
            }
        }

        static Page Current()
        {
            var modals = app.MainPage.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            return page is NavigationPage nav ? nav.CurrentPage : page;
        }

        static void Run(string line)
        {
            if (line == "back")
            {
                if (app.MainPage.Navigation.ModalStack.Count > 0)
                    app.MainPage.Navigation.PopModalAsync();
                else
                    app.MainPage.Navigation.PopAsync();
                return;
            }
            var parts = line.Split(new[] { ' ' }, 2);
            if (!int.TryParse(parts[0], out var n) || n < 1 || n > controls.Count)
                return;
            var control = controls[n - 1];
            if (control is Entry entry)
                entry.Text = parts.Length > 1 ? parts[1] : "";
            else if (control is Button button)
                button.SendClicked();
        }

        // Redraws soon after anything on the page changes (socket events arrive on other threads).
        static void Changed(object sender, EventArgs e) => redraw.Change(100, Timeout.Infinite);

        static void Draw()
        {
            lock (screen)
            {
                var page = Current();
                if (page != shown)
                {
                    shown?.SendDisappearing();
                    shown = page;
                    page.SendAppearing();
                }
                controls = new List<View>();
                var lines = new List<string>();
                Show(page, lines);
                Console.Write("\x1b[2J\x1b[H" + string.Join("\n", lines) + "\n> ");
            }
        }

        static void Show(Element element, List<string> lines)
        {
            switch (element)
            {
                case Label label:
                    lines.Add(label.Text);
                    Watch(label);
                    return;
                case Entry entry:
                    controls.Add(entry);
                    var text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    lines.Add($"[{controls.Count}] {(string.IsNullOrEmpty(text) ? "(" + entry.Placeholder + ")" : text)}");
                    return;
                case Button button:
                    controls.Add(button);
                    lines.Add($"<{controls.Count}> {button.Text}");
                    Watch(button);
                    return;
                case ItemsView list:
                    lines.Add("----");
                    if (list.ItemsSource is INotifyCollectionChanged changing)
                    {
                        changing.CollectionChanged -= Changed;
                        changing.CollectionChanged += Changed;
                    }
                    foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
                    {
                        var view = (View)list.ItemTemplate.CreateContent();
                        view.BindingContext = item;
                        Show(view, lines);
                    }
                    lines.Add("----");
                    return;
                case ContentPage page:
                    Show(page.Content, lines);
                    return;
                case Frame frame:
                    Show(frame.Content, lines);
                    return;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        Show(child, lines);
                    return;
            }
        }

        static void Watch(BindableObject element)
        {
            element.PropertyChanged -= Changed;
            element.PropertyChanged += Changed;
        }
    }
}
