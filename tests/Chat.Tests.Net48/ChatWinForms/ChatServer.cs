using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat.Tests.ChatWinForms
{
    /// <summary>
    /// Starts the chat stand-in (stubs/Servers, "chat") on 127.0.0.1:5082, the client's own setting,
    /// fresh for each test, and stops it after.
    /// </summary>
    public class ChatServer : IDisposable
    {
        readonly Process server;

        public ChatServer()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Chat.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var dll = Path.Combine(root, "stubs/Servers/bin/Debug/net10.0/Servers.dll");
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" chat --urls http://127.0.0.1:5082 --Logging:LogLevel:Default=Warning") { UseShellExecute = false });
            var end = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", 5082)) return; }
                catch (SocketException) when (DateTime.Now < end) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// Runs test bodies on one thread of their own, as the program's UI thread: continuations the
    /// program posts there run while Until pumps its messages. Mono's own Windows Forms context
    /// sends every post to the one thread that first made a control, so the tests use this one.
    /// </summary>
    public static class Ui
    {
        static readonly BlockingCollection<Action> bodies = new BlockingCollection<Action>();
        static readonly ConcurrentQueue<Action> posts = new ConcurrentQueue<Action>();

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posts.Enqueue(() => d(state));
        }

        static Ui()
        {
            var thread = new Thread(() =>
            {
                while (true)
                {
                    if (bodies.TryTake(out var body, 10))
                        body();
                    else
                        Application.DoEvents();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            bodies.Add(() =>
            {
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new Context());
                try { body(); }
                catch (Exception e) { error = e; }
                finally { WindowsFormsSynchronizationContext.AutoInstall = true; }
                done.Set();
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                while (posts.TryDequeue(out var post))
                    post();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Wait<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            return task.Result;
        }

        /// <summary>
        /// Acts on the first open form that matches once a modal loop shows it.
        /// </summary>
        public static void OnDialog(Func<Form, bool> which, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(which);
                if (form == null)
                    return;
                timer.Stop();
                act(form);
            };
            timer.Start();
        }
    }

    /// <summary>
    /// A second member on a bare socket, speaking the server's packets.
    /// </summary>
    public class OtherClient
    {
        public readonly ClientWebSocket Socket = new ClientWebSocket();

        public OtherClient(string name, string password)
        {
            Socket.ConnectAsync(new Uri("ws://127.0.0.1:5082/"), CancellationToken.None).Wait();
            Send(new { name, password });
        }

        public void Send(object packet) =>
            Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(packet))), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

        /// <summary>
        /// Skips packets until one matches; null once the server closes the socket.
        /// </summary>
        public JObject Receive(Func<JObject, bool> which)
        {
            var buffer = new byte[8192];
            while (true)
            {
                var result = Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                var packet = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (which(packet))
                    return packet;
            }
        }
    }
}
