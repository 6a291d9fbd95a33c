// Stand-in for the chat server that the Windows Forms client (003_Chat/src/Chat, namespace Chat) talks to
// over a websocket. Members come from chat-users.json; messages, sessions and bans live in memory.
// Packets are JSON texts. From the client: {"name","password"} first, then {"Message"},
// {"IdMessage","Delete"}, {"idUser","reason","_delete"} and {"idUser","statistic"}. To the client:
// {"auth","isAdmin"|"reason"}, {"ID","Name","OnlineStatus"}, {"ID","OwnerID","Date","Message"},
// {"idMessage","Delete"}, {"ID","OnlineStatus"} and {"statistic","count","periods"}.
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

static class ChatServer
{
    class Member
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string Password { get; set; } = "";
        public bool isAdmin { get; set; }
        public WebSocket? Socket;
        public string? BanReason;
        public int Count;
        public List<JsonObject> Periods = new();
    }

    static readonly object gate = new();
    static List<Member> members = new();
    static readonly List<JsonObject> messages = new();
    static int lastMessageId;

    public static void Map(WebApplication app)
    {
        members = JsonSerializer.Deserialize<List<Member>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "chat-users.json")))!;
        Sockets.Map(app, Serve);
    }

    static async Task Serve(WebSocket socket)
    {
        var signIn = await Receive(socket);
        if (signIn == null)
            return;
        Member? me;
        string? refusal = null;
        List<JsonObject> greeting = new();
        lock (gate)
        {
            me = members.FirstOrDefault(m => m.Name == (string?)signIn["name"]);
            if (me == null || me.Password != (string?)signIn["password"])
                refusal = "Неверное имя или пароль";
            else if (me.BanReason != null)
                refusal = "Заблокирован: " + me.BanReason;
            else if (me.Socket != null)
                refusal = "Пользователь уже в сети";
            else
            {
                me.Socket = socket;
                me.Periods.Add(new JsonObject { ["start"] = Now(), ["end"] = "" });
                greeting.Add(new JsonObject { ["auth"] = true, ["isAdmin"] = me.isAdmin });
                foreach (var m in members)
                    greeting.Add(new JsonObject { ["ID"] = m.ID, ["Name"] = m.Name, ["OnlineStatus"] = m.Socket != null });
                greeting.AddRange(messages);
            }
        }
        if (refusal != null)
        {
            await Send(socket, new JsonObject { ["auth"] = false, ["reason"] = refusal });
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            return;
        }
        foreach (var packet in greeting)
            await Send(socket, packet);
        await Broadcast(new JsonObject { ["ID"] = me!.ID, ["OnlineStatus"] = true }, except: me);

        JsonObject? data;
        while ((data = await Receive(socket)) != null)
            await Handle(me, data);

        lock (gate)
        {
            me.Socket = null;
            me.Periods[^1]["end"] = Now();
        }
        await Broadcast(new JsonObject { ["ID"] = me.ID, ["OnlineStatus"] = false });
    }

    static async Task Handle(Member me, JsonObject data)
    {
        if (data["Message"] != null)
        {
            JsonObject message;
            lock (gate)
            {
                message = new JsonObject { ["ID"] = ++lastMessageId, ["OwnerID"] = me.ID, ["Date"] = Now(), ["Message"] = (string?)data["Message"] };
                messages.Add(message);
                me.Count++;
            }
            await Broadcast(message);
        }
        if (!me.isAdmin)
            return;
        if (data["Delete"] != null)
        {
            var id = (int?)data["IdMessage"];
            bool removed;
            lock (gate)
                removed = messages.RemoveAll(m => (int?)m["ID"] == id) > 0;
            if (removed)
                await Broadcast(new JsonObject { ["idMessage"] = id, ["Delete"] = true });
        }
        else if (data["_delete"] != null)
        {
            WebSocket? banned;
            var reason = (string?)data["reason"] ?? "";
            lock (gate)
            {
                var member = members.FirstOrDefault(m => m.ID == (int?)data["idUser"]);
                if (member == null)
                    return;
                member.BanReason = reason;
                banned = member.Socket;
            }
            // A close description holds at most 123 bytes.
            var description = "Заблокирован: " + reason;
            while (Encoding.UTF8.GetByteCount(description) > 123)
                description = description[..^1];
            if (banned != null)
                await InTurn(banned, () => banned.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, description, CancellationToken.None));
        }
        else if (data["statistic"] != null)
        {
            JsonObject answer;
            lock (gate)
            {
                var member = members.FirstOrDefault(m => m.ID == (int?)data["idUser"]);
                if (member == null)
                    return;
                answer = new JsonObject { ["statistic"] = true, ["count"] = member.Count, ["periods"] = new JsonArray(member.Periods.Select(p => (JsonNode)p.DeepClone()).ToArray()) };
            }
            await Send(me.Socket!, answer);
        }
    }

    static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    static async Task Broadcast(JsonObject packet, Member? except = null)
    {
        List<WebSocket> sockets;
        lock (gate)
            sockets = members.Where(m => m.Socket != null && m != except).Select(m => m.Socket!).ToList();
        foreach (var socket in sockets)
            await Send(socket, packet);
    }

    // One send at a time on a socket.
    static readonly ConditionalWeakTable<WebSocket, SemaphoreSlim> sending = new();

    static Task Send(WebSocket socket, JsonObject packet) =>
        InTurn(socket, () => socket.SendAsync(Encoding.UTF8.GetBytes(packet.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None));

    static async Task InTurn(WebSocket socket, Func<Task> send)
    {
        var turn = sending.GetValue(socket, _ => new SemaphoreSlim(1));
        await turn.WaitAsync();
        try
        {
            if (socket.State == WebSocketState.Open)
                await send();
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            turn.Release();
        }
    }

    static async Task<JsonObject?> Receive(WebSocket socket)
    {
        try
        {
            var text = await Sockets.Receive(socket, CancellationToken.None);
            return text == null ? null : JsonNode.Parse(text) as JsonObject;
        }
        catch (Exception e) when (e is WebSocketException or JsonException)
        {
            return null;
        }
    }
}
