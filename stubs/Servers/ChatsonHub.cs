// Stand-in for the SignalR 2 chat server that the Android chat library 001_Chat talks to: hub "ChatsonHub"
// at /signalr, speaking the part of the SignalR 2 protocol that Microsoft.AspNet.SignalR.Client 2.4.2 uses
// over the longPolling and serverSentEvents transports (negotiate, connect, reconnect, start, send, poll,
// abort). It does the hub's work: availability (Hub:Open=false or the advisor's /close closes the chat),
// the reasons from ChatsonHub.reasons.json, the user's details, and relaying messages between the app user
// and an advisor who types at this console or posts the same lines to /advisor (see README).
//
// Server methods, each answered by a push to the caller (payloads are the shapes of 001_Chat/src/Models):
//   IsChatAvailable(ChatAvailableParam)  -> OnIsChatAvailable(ChatLongestWaitTimeResponse)
//   SendChatUserInformation(name, email) -> OnChatUserInfoSave(ChatInteractionId)
//   GetChatReasons()                     -> OnChatReasons(ChatReasonsResponse)
//   SendMessage(BotMessage)              the first of an interaction is the reason picked: the advisor
//                                        takes the chat -> OnChatInitiate; later ones go to the advisor;
//                                        an unknown or ended interaction fails
//   AcknowledgeAgentMessage(ChatInteractionId)  recorded for the advisor
// From the advisor, each an AdvisorChatGetMessagesResponse: OnChatInitiate (the advisor joins and greets),
// chatsonResponse (a message in ChatContentsMessage, or the advisor leaving in ChatMembersRemoved, which
// ends the interaction), typingStatusChange (ChatMembersChanged with IsTyping).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

static class ChatsonHub
{
    const string HubName = "ChatsonHub";
    const double KeepAlive = 2, DisconnectTimeout = 6, ConnectionTimeout = 110;

    static readonly ConcurrentDictionary<string, Connection> connections = new();
    static readonly ConcurrentDictionary<string, ChatSession> chats = new();
    static readonly List<string> transcript = new();
    static ChatSession? current;
    static bool open = true;
    static string advisorName = "Advisor", greeting = "Hi {0}, you're through to {1}. How can I help?";
    static CancellationToken stopping;
    static Timer? sweeper;

    sealed class Connection
    {
        public DateTime LastSeen = DateTime.UtcNow;
        public int Requests;
        public readonly CancellationTokenSource Aborted = new();
        readonly List<(long Id, string Json)> queue = new();
        long lastId;
        TaskCompletionSource signal = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task Changed { get { lock (queue) return signal.Task; } }

        public void Push(string json)
        {
            lock (queue)
            {
                queue.Add((++lastId, json));
                signal.TrySetResult();
                signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        // Drops what the client has acknowledged with its cursor and returns what is left.
        public (long Cursor, List<string> Messages) Take(long after)
        {
            lock (queue)
            {
                queue.RemoveAll(m => m.Id <= after);
                return (lastId, queue.Select(m => m.Json).ToList());
            }
        }
    }

    sealed class ChatSession
    {
        public required string Id;
        public string Name = "", Email = "";
        public Connection? Connection;
        public DateTime Waiting = DateTime.UtcNow;
        public bool Started;
    }

    public static void Map(WebApplication app)
    {
        open = app.Configuration.GetValue("Hub:Open", true);
        advisorName = app.Configuration["Hub:AdvisorName"] ?? advisorName;
        greeting = app.Configuration["Hub:Greeting"] ?? greeting;
        // A stopping hub ends its open requests.
        stopping = app.Lifetime.ApplicationStopping;
        // Request logs would bury the advisor's conversation on this console.
        ((IConfigurationBuilder)app.Configuration).AddInMemoryCollection([new("Logging:LogLevel:Microsoft.AspNetCore", "Warning")]);

        app.MapGet("/signalr/negotiate", (HttpContext http) =>
        {
            var id = Guid.NewGuid().ToString();
            var token = Guid.NewGuid().ToString("N") + ":" + id;
            connections[token] = new Connection();
            return Results.Json(new Dictionary<string, object?>
            {
                ["Url"] = "/signalr", ["ConnectionToken"] = token, ["ConnectionId"] = id,
                ["KeepAliveTimeout"] = KeepAlive * 2, ["DisconnectTimeout"] = DisconnectTimeout,
                ["ConnectionTimeout"] = ConnectionTimeout, ["TryWebSockets"] = false,
                ["ProtocolVersion"] = http.Request.Query["clientProtocol"].ToString(),
                ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0,
            });
        });
        string[] methods = ["GET", "POST"];
        foreach (var request in new[] { "connect", "reconnect", "poll" })
            app.MapMethods("/signalr/" + request, methods, (HttpContext http) => Receive(http, request));
        app.MapMethods("/signalr/start", methods, (HttpContext http) =>
            Find(http) == null ? Results.StatusCode(403) : Results.Text("{\"Response\":\"started\"}", "application/json"));
        // An abort ends the connection's open stream or poll too: the client's Stop waits for that.
        app.MapMethods("/signalr/abort", methods, (HttpContext http) =>
        {
            if (connections.TryRemove(http.Request.Query["connectionToken"].ToString(), out var c))
            {
                c.Aborted.Cancel();
                Gone(c);
            }
            return Results.Ok();
        });
        app.MapPost("/signalr/send", (HttpRequest request) => Send(request.HttpContext));

        app.MapPost("/advisor", async (HttpRequest request) =>
        {
            var error = Advisor((await new StreamReader(request.Body).ReadToEndAsync()).Trim());
            return error == null ? Results.Ok() : Results.Conflict(error);
        });
        app.MapGet("/advisor", () => { lock (transcript) return string.Join("\n", transcript) + "\n"; });

        sweeper = new Timer(_ => Sweep(), null, 5000, 5000);
        new Thread(ReadConsole) { IsBackground = true }.Start();
        Console.WriteLine($"hub {HubName}, chat {(open ? "open" : "closed")}; type a line to answer, or /typing, /stoptyping, /leave, /close, /open");
    }

    static Connection? Find(HttpContext http) =>
        connections.TryGetValue(http.Request.Query["connectionToken"].ToString(), out var c) ? c : null;

    // connect, reconnect and poll: the event stream for serverSentEvents; for longPolling, a poll that waits for
    // messages, while connect and reconnect are answered at once.
    static async Task Receive(HttpContext http, string request)
    {
        var c = Find(http);
        if (c == null) { http.Response.StatusCode = 403; return; }
        Interlocked.Increment(ref c.Requests);
        long.TryParse(http.Request.Query["messageId"], out var after);
        using var ended = CancellationTokenSource.CreateLinkedTokenSource(http.RequestAborted, stopping, c.Aborted.Token);
        try
        {
            if (http.Request.Query["transport"] == "serverSentEvents")
            {
                http.Response.ContentType = "text/event-stream";
                await Write(http, "data: initialized\n\n");
                if (request == "connect") await Write(http, "data: {\"C\":\"0\",\"S\":1,\"M\":[]}\n\n");
                while (!ended.IsCancellationRequested)
                {
                    var changed = c.Changed;
                    var (cursor, messages) = c.Take(after);
                    if (messages.Count > 0)
                    {
                        await Write(http, "data: " + Envelope(cursor, messages) + "\n\n");
                        after = cursor;
                    }
                    else if (await Task.WhenAny(changed, Task.Delay(TimeSpan.FromSeconds(KeepAlive), ended.Token)) != changed && !ended.IsCancellationRequested)
                        await Write(http, "data: {}\n\n");
                }
            }
            else
            {
                http.Response.ContentType = "application/json; charset=UTF-8";
                if (request == "connect") { await Write(http, "{\"C\":\"0\",\"S\":1,\"M\":[]}"); return; }
                var changed = c.Changed;
                var (cursor, messages) = c.Take(after);
                if (messages.Count == 0 && request == "poll")
                {
                    await Task.WhenAny(changed, Task.Delay(TimeSpan.FromSeconds(ConnectionTimeout), ended.Token));
                    (cursor, messages) = c.Take(after);
                }
                await Write(http, Envelope(cursor, messages));
            }
        }
        catch (OperationCanceledException) { }
        catch (IOException) { }
        finally
        {
            c.LastSeen = DateTime.UtcNow;
            Interlocked.Decrement(ref c.Requests);
        }
    }

    static string Envelope(long cursor, List<string> messages) => $"{{\"C\":\"{cursor}\",\"M\":[{string.Join(",", messages)}]}}";

    static async Task Write(HttpContext http, string text)
    {
        await http.Response.WriteAsync(text);
        await http.Response.Body.FlushAsync();
    }

    // The body is data=<url-encoded invocation> and comes with no content type, so it is read raw.
    static async Task<IResult> Send(HttpContext http)
    {
        var c = Find(http);
        if (c == null) return Results.StatusCode(403);
        var raw = await new StreamReader(http.Request.Body).ReadToEndAsync();
        var data = raw.Split('&').FirstOrDefault(p => p.StartsWith("data="))?[5..] ?? "";
        var call = JsonNode.Parse(Uri.UnescapeDataString(data.Replace('+', ' ')))!;
        var result = new JsonObject { ["I"] = call["I"]?.ToString() };
        try
        {
            if (!string.Equals(call["H"]?.ToString(), HubName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"'{call["H"]}' Hub could not be resolved.");
            Invoke(c, call["M"]?.ToString() ?? "", call["A"] as JsonArray ?? new JsonArray());
        }
        catch (InvalidOperationException e)
        {
            result["E"] = e.Message;
        }
        return Results.Text(result.ToJsonString(), "application/json; charset=UTF-8");
    }

    static void Invoke(Connection c, string method, JsonArray args)
    {
        lock (chats)
        {
            switch (method)
            {
                case "IsChatAvailable":
                    var department = args.FirstOrDefault()?["Department"]?.ToString();
                    var waiting = chats.Values.Where(s => !s.Started && s.Connection != null).Select(s => DateTime.UtcNow - s.Waiting);
                    Call(c, "OnIsChatAvailable", new JsonObject
                    {
                        ["IsChatAvailable"] = open, ["Workgroup"] = department,
                        ["Message"] = open ? "Chat is available" : "Chat is closed",
                        ["WaitTime"] = waiting.DefaultIfEmpty(TimeSpan.Zero).Max().ToString(@"hh\:mm\:ss"),
                        ["UtteranceLogging"] = false,
                    });
                    return;

                case "GetChatReasons":
                    var file = Path.Combine(AppContext.BaseDirectory, "ChatsonHub.reasons.json");
                    Call(c, "OnChatReasons", JsonNode.Parse(File.ReadAllText(file)));
                    return;

                case "SendChatUserInformation":
                    var session = new ChatSession
                    {
                        Id = Guid.NewGuid().ToString("N"), Connection = c,
                        Name = args.ElementAtOrDefault(0)?.ToString() ?? "", Email = args.ElementAtOrDefault(1)?.ToString() ?? "",
                    };
                    chats[session.Id] = session;
                    Log($"info {session.Name} {session.Email}");
                    Call(c, "OnChatUserInfoSave", session.Id);
                    return;

                // The first message of a chat is the reason the user picked: the advisor takes the chat then.
                case "SendMessage":
                    var message = args.FirstOrDefault();
                    var id = message?["ChatInteractionId"]?.ToString() ?? "";
                    if (!chats.TryGetValue(id, out var chat)) throw new InvalidOperationException("This chat has ended.");
                    chat.Connection = c;
                    var text = message?["Text"]?.ToString();
                    if (chat.Started)
                    {
                        Log($"user: {text}");
                        return;
                    }
                    if (!open) throw new InvalidOperationException("Chat is closed.");
                    Log($"chat {chat.Name}: {text}");
                    Start(chat);
                    return;

                case "AcknowledgeAgentMessage":
                    Log($"ack {args.FirstOrDefault()}");
                    return;

                default:
                    throw new InvalidOperationException($"'{method}' method could not be resolved.");
            }
        }
    }

    // The advisor takes the chat: joins it and greets the user.
    static void Start(ChatSession chat)
    {
        chat.Started = true;
        current = chat;
        var response = Response();
        ((JsonArray)response["ChatMembersMessage"]!).Add(Members("ChatMembersAdded", Member(chat, false)));
        ((JsonArray)response["ChatContentsMessage"]!).Add(Contents(chat, string.Format(greeting, chat.Name, advisorName)));
        Call(chat.Connection!, "OnChatInitiate", response);
    }

    static JsonObject Response() => new()
    {
        ["ChatContentsMessage"] = new JsonArray(), ["ChatMembersMessage"] = new JsonArray(),
        ["ChatInteractionChangedMessage"] = new JsonArray(),
    };

    static JsonObject Member(ChatSession chat, bool typing) => new()
    {
        ["ChatMemberType"] = "Agent", ["DisplayName"] = advisorName, ["InteractionID"] = chat.Id,
        ["UserID"] = advisorName.ToLowerInvariant(), ["IsTyping"] = typing,
    };

    static JsonObject Members(string list, JsonObject member) => new()
    {
        ["ChatMembersAdded"] = new JsonArray(), ["ChatMembersChanged"] = new JsonArray(), ["ChatMembersRemoved"] = new JsonArray(),
        [list] = new JsonArray(member),
    };

    static JsonObject Contents(ChatSession chat, string text) => new()
    {
        ["MessagesAdded"] = new JsonArray(new JsonObject
        {
            ["ChatMember"] = Member(chat, false), ["Text"] = text, ["Timestamp"] = DateTime.UtcNow,
        }),
    };

    // Pushes a client call {H, M, A} onto the connection's stream.
    static void Call(Connection c, string method, JsonNode? arg) =>
        c.Push(new JsonObject { ["H"] = HubName, ["M"] = method, ["A"] = new JsonArray(arg) }.ToJsonString());

    // One advisor line, from the console or POST /advisor: text is said in the chat, /typing and /stoptyping
    // show the advisor typing, /leave ends the chat, /close and /open set whether chat is available.
    // Returns why it could not be done.
    static string? Advisor(string line)
    {
        lock (chats)
        {
            switch (line)
            {
                case "/close": open = false; Console.WriteLine("chat closed to new users"); return null;
                case "/open": open = true; Console.WriteLine("chat open"); return null;
            }
            var chat = current;
            if (chat == null || chat.Connection == null) return "no chat";
            var response = Response();
            switch (line)
            {
                case "/typing":
                case "/stoptyping":
                    ((JsonArray)response["ChatMembersMessage"]!).Add(Members("ChatMembersChanged", Member(chat, line == "/typing")));
                    Call(chat.Connection, "typingStatusChange", response);
                    return null;
                case "/leave":
                    ((JsonArray)response["ChatMembersMessage"]!).Add(Members("ChatMembersRemoved", Member(chat, false)));
                    chats.TryRemove(chat.Id, out _);
                    current = null;
                    break;
                default:
                    if (line.StartsWith('/')) return $"unknown command {line}";
                    ((JsonArray)response["ChatContentsMessage"]!).Add(Contents(chat, line));
                    break;
            }
            Call(chat.Connection, "chatsonResponse", response);
            return null;
        }
    }

    static void ReadConsole()
    {
        string? line;
        while ((line = Console.ReadLine()) != null)
            if (line.Trim() != "" && Advisor(line.Trim()) is string error)
                Console.WriteLine("! " + error);
    }

    // A connection with no request open for longer than the disconnect timeout is gone.
    static void Sweep()
    {
        foreach (var (token, c) in connections)
            if (c.Requests == 0 && DateTime.UtcNow - c.LastSeen > TimeSpan.FromSeconds(DisconnectTimeout) && connections.TryRemove(token, out _))
                Gone(c);
    }

    static void Gone(Connection c)
    {
        lock (chats)
            foreach (var chat in chats.Values.Where(s => s.Connection == c))
            {
                chat.Connection = null;
                Log($"{chat.Name} disconnected");
            }
    }

    // What the app users did, for the advisor to read; GET /advisor returns it too.
    static void Log(string line)
    {
        lock (transcript) transcript.Add(line);
        Console.WriteLine(line);
    }
}
