/*
 * Starts the agent server process once per xUnit collection, waits until it answers, and offers
 * helpers that post customer messages and sign agents in, reading the verification code from the
 * server's captured console output. The static Ui class runs the client on the test thread. Open
 * installs a queueing SynchronizationContext, writes a fresh config holding a real token and shows
 * MainForm. Until then alternates between running the queued continuations and pumping the Windows
 * Forms message loop until a condition holds. Reflection helpers reach private fields and methods
 * by name, and OnDialog arms a timer before a modal call so the dialog can be answered from inside
 * its own loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ChatCliente;
using Xunit;

namespace ChatClienteTests
{
    // Runs the stand-in agent server (stubs/Servers, "agent") on loopback for the client's tests.
    public sealed class AgentServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5381";
        /// <summary>
        /// Each fixture gets its own update folder under the temp path, passed to the server as
        /// --updates, so release files one run drops there are never seen by another; Dispose
        /// deletes the folder.
        /// </summary>
        public readonly string Updates = Path.Combine(Path.GetTempPath(), "chatcliente-upd-" + Guid.NewGuid().ToString("N"));
        readonly Process server;
        /// <summary>
        /// Collects the server's standard output line by line. The process's reader thread writes
        /// it while tests read it, so every access locks on it.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        public AgentServerFixture()
        {
            Directory.CreateDirectory(Updates);
            // Walks up from the test binaries' folder until a directory holds Chat.slnx, so the
            // server DLL path is built from the solution root whatever the depth of the build
            // output.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Chat.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + root + "/stubs/Servers/bin/Debug/net10.0/Servers.dll\" agent --urls " + Url + " --updates \"" + Updates + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Only standard output is kept, because that is where the server prints the mailed
            // codes that Code searches. Standard error is also read asynchronously but discarded,
            // so neither pipe can fill and stall the server.
            server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Polls /updates/latest until it answers. Up to 150 ApiExceptions are swallowed with
            // 200 ms pauses, about 30 seconds in all; the 151st failure escapes the filter and
            // fails the fixture's construction.
            for (int i = 0; ; i++)
                try { new Api { Base = Url }.Get("/updates/latest"); break; }
                catch (ApiException) when (i < 150) { Thread.Sleep(200); }
        }

        /// <summary>
        /// A snapshot of everything the server has printed so far, taken under the lock.
        /// </summary>
        public string Output { get { lock (output) return output.ToString(); } }

        public void Dispose()
        {
            // Cleanup errors are swallowed, so a server that already exited or a folder still in
            // use cannot fail the run.
            try { server.Kill(); server.WaitForExit(5000); } catch { }
            try { Directory.Delete(Updates, true); } catch { }
        }

        // A customer writes in; returns the conversation id.
        public static long Customer(string name, string body, string channel = "web", string email = "", string phone = "")
        {
            // Posts without a token, as a customer would, and reads the id from the nested
            // conversation object of the reply.
            var r = new Api { Base = Url }.Post("/customer/messages", new Dictionary<string, object> {
                { "name", name }, { "body", body }, { "channel", channel }, { "email", email }, { "phone", phone } });
            return U.L(r["conversation"] as Dictionary<string, object>, "id");
        }

        // Signs an agent in, with the code the server "mails" to its console when it asks for one.
        internal Api Agent(string email, string password)
        {
            var a = new Api { Base = Url };
            Func<string, Dictionary<string, object>> login = code => a.Post("/auth/login", new Dictionary<string, object> { { "email", email }, { "password", password }, { "code", code } });
            // The first attempt sends an empty code. A 428 reply means the server wants a
            // verification code, so after a 300 ms pause for the server to print it, the login is
            // retried with the newest code from the output. Any other status propagates to the
            // caller.
            try { a.Token = U.S(login(""), "token"); }
            catch (ApiException e) when (e.Status == 428) { Thread.Sleep(300); a.Token = U.S(login(Code(email)), "token"); }
            return a;
        }

        public string Code(string email)
        {
            // Takes the last match, so when an address has received several codes the newest one
            // wins. With no match at all, Last throws InvalidOperationException.
            return Regex.Matches(Output, "Para: " + Regex.Escape(email) + @" .* Tu código es (\d+)").Cast<Match>().Last().Groups[1].Value;
        }
    }

    /// <summary>
    /// Tests in the "agent" collection share one AgentServerFixture and xUnit runs them one after
    /// another, so server state carries over from test to test.
    /// </summary>
    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentServerFixture> { }

    // Drives the client's windows from the test thread: private members by reflection, the message loop by hand.
    // Continuations the client awaits are queued here and run by Until: Mono's own Windows Forms context would
    // send them to whichever thread made the process's first control, which another test class may own.
    static class Ui
    {
        /// <summary>
        /// Instance and static, public and non-public, because the tests reach private client state
        /// by name.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Continuations posted to Context wait here until Until runs them on the test thread.
        /// </summary>
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posts = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        class Context : SynchronizationContext
        {
            /// <summary>
            /// Only Post is overridden; Send keeps the base behaviour of running the callback at
            /// once on the caller's thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { posts.Enqueue(() => d(state)); }
        }

        public static T Get<T>(object o, string name)
        {
            // Walks up the type hierarchy, checking fields before properties at each level, so
            // private members declared on a base class are found too. The value is cast to T, so
            // asking for the wrong T throws InvalidCastException.
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All);
                if (f != null) return (T)f.GetValue(o);
                var p = t.GetProperty(name, All);
                if (p != null) return (T)p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        /// <summary>
        /// Unlike Get, this looks only at the object's own runtime type.
        /// </summary>
        public static void Set(object o, string name, object v) { o.GetType().GetField(name, All).SetValue(o, v); }

        // Calls a method by name and argument count; a returned Task is pumped until it ends.
        public static object Call(object o, string name, params object[] args)
        {
            // Overloads are told apart by argument count and by each argument being an instance of
            // its parameter type. A null argument matches any parameter, and the first method that
            // fits is the one called.
            var m = o.GetType().GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length
                && x.GetParameters().Select(p => p.ParameterType).Zip(args, (p, a) => a == null || p.IsInstanceOfType(a)).All(ok => ok));
            var r = m.Invoke(o, args);
            var task = r as Task;
            // An async method returns at its first await. Pumping until its Task completes runs
            // the queued continuations, so the call has finished by the time Call returns.
            if (task != null) Until(() => task.IsCompleted);
            return r;
        }

        public static void Until(Func<bool> done, int ms = 20000)
        {
            var sw = Stopwatch.StartNew();
            // The condition is checked first, then the timeout, then all queued continuations run,
            // pending window messages are pumped and the thread sleeps 20 ms. A condition that is
            // already true returns at once without pumping; past the limit (20 s by default) the
            // loop throws TimeoutException.
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms) throw new TimeoutException("condition not met in " + ms + " ms");
                Action post;
                while (posts.TryDequeue(out post)) post();
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Lets the client run for about ms milliseconds by using elapsed time as the only
        /// condition.
        /// </summary>
        public static void Pump(int ms) { var sw = Stopwatch.StartNew(); Until(() => sw.ElapsedMilliseconds > ms); }

        // Acts on the next visible form that matches, from inside the modal loop that shows it.
        public static void OnDialog(Func<Form, bool> match, Action<Form> act)
        {
            // A Forms timer ticks through the message loop, including the nested loop of
            // ShowDialog, so it fires while the tested call is still blocked on its dialog; it
            // must therefore be armed before that call. It checks every 100 ms, stops at the first
            // visible form that matches, and disposes itself so it acts only once.
            var t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && match(x));
                if (f == null) return;
                t.Stop(); t.Dispose();
                act(f);
            };
            t.Start();
        }

        /// <summary>
        /// Matches by type name, since the message box is reachable only through
        /// Application.OpenForms. Setting DialogResult closes a modal form with that result.
        /// </summary>
        public static void Answer(DialogResult r) { OnDialog(f => f.GetType().Name.Contains("MessageBox"), f => f.DialogResult = r); }

        /// <summary>
        /// Depth-first, each parent before its children, over the whole control tree below root,
        /// root itself excluded.
        /// </summary>
        public static IEnumerable<T> Find<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T) yield return (T)c;
                foreach (var x in Find<T>(c)) yield return x;
            }
        }

        // The client as Program starts it, for an agent whose session was remembered.
        public static MainForm Open(AgentServerFixture srv, string email, string password, string emojis = "")
        {
            // Stops Windows Forms from installing its own context when the first control is made,
            // so the Context set on the next line stays current on the test thread.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new Context());
            // Each client gets its own config file in a new temp folder, so a session one test
            // saves never leaks into another.
            Config.File = Path.Combine(Path.GetTempPath(), "chatcliente-" + Guid.NewGuid().ToString("N"), "config.json");
            // The token comes from a real sign-in, so the client starts already signed in.
            new Config { Server = AgentServerFixture.Url, Email = email, Token = srv.Agent(email, password).Token, Emojis = emojis }.Save();
            var f = new MainForm(false);
            f.Show();
            // Waits until the client has loaded its agent into me and finished its first sync, so
            // tests start from a filled list.
            Until(() => Get<Dictionary<string, object>>(f, "me") != null && !Get<bool>(f, "firstSync"));
            return f;
        }

        public static void Quit(MainForm f)
        {
            // The client's timers are stopped so none ticks after dispose, and quitting is raised
            // before Close. The ring window is a separate form and is hidden explicitly; DoEvents
            // then handles the messages that the close and dispose queued.
            foreach (var t in new[] { "timer", "updTimer", "trayBlink" }) Get<System.Windows.Forms.Timer>(f, t).Stop();
            Set(f, "quitting", true);
            f.Close();
            Get<Form>(f, "ringForm").Hide();
            f.Dispose();
            Application.DoEvents();
        }

        public static void Sync(MainForm f) { Call(f, "Sync"); }
        public static Dictionary<long, Dictionary<string, object>> Convs(MainForm f) { return Get<Dictionary<long, Dictionary<string, object>>>(f, "convs"); }
    }
}
