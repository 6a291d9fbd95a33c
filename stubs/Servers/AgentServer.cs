// Stand-in for the chat server of the Windows Forms agent client (003_Chat/src/ChatCliente), which cannot be had.
// Keeps agents, conversations, messages, templates, sign-up requests and typing in memory; agents, roles, templates
// and pending sign-ups come from agent/agents.json beside the server (--agents FILE picks another).
// Start: dotnet run --project stubs/Servers -- agent --urls http://127.0.0.1:5081 [--updates DIR]
//
// JSON in and out, times in Unix ms. Errors: the HTTP status and {"error": text, "message": text}; an unknown route
// is 404 "Ruta no encontrada". Agent routes need "Authorization: Bearer <token>" (401 without a valid one).
//   POST /auth/login {email,password,code} -> {token, agent}; 401 wrong password, 403 not enabled, 428 code needed
//        (the message is the prompt; the code is printed on this console as if mailed). POST /auth/logout.
//   GET /me -> {agent}.  POST /me/offline (online again at the next sync).
//   GET /sync?since=N -> {now, business_open, wait_minutes, agent, conversations, messages, deleted (conversation
//        ids), agents, typing [{id, by}] (by 0 = the customer), signups}; conversations and messages changed after
//        N, everything for since=0. Use "now" as the next since.
//   POST /conversations/{id}/accept | resolve | reopen | transfer {agent_id, note} -> {conversation}
//   POST /conversations/{id}/email {to: "a@b.c,d@e.f", intro} -> {sent[], failed[]} (an address on .invalid fails)
//   POST /conversations/{id}/typing {typing: bool}.  DELETE /conversations/{id}
//   GET /conversations/{id}/thread -> {conversations, messages} (all the person's chats), /messages ->
//        {conversation, messages}, /history -> {history [{id, channel, status, created_at,
//        updated_at, assigned_to, agent, subject}]} (the person's other chats, newest first)
//   POST /conversations/{id}/messages {body}; POST /conversations/{id}/files (multipart, field "file");
//   POST /messages/{id} {body} (edit); DELETE /messages/{id}: each -> {conversation, message}
//   GET /files/{id}/{name}: an uploaded file, at the message's media_url
//   GET /templates -> {templates}; POST /templates {title, body} and POST /templates/{id} -> {template, templates};
//   DELETE /templates/{id} -> {templates}
//   POST /signups {name, email, password} (no sign-in); POST /signups/{id} {action: enable | reject} -> {signups}
//   Customer side (no sign-in): POST /customer/messages {name, email, phone, channel (web | whatsapp | facebook),
//        body, lang, country, page_url, answers [{label, value}]} -> {conversation, message}; continues the
//        person's open chat on that channel, or starts one (after a resolved one, a new chat). POST /customer/typing {id, typing}.
//        GET /customer/messages?id=N -> {conversation, messages (without the team's notes), typing (an agent is)}.
//   Updates (no sign-in): the newest "<name>-<version>.exe" in the folder --updates (default ./updates).
//        GET /updates/latest -> {version, name, size, sha256, url} (version "" when none); GET /updates/file/{name}.
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.StaticFiles;

static class AgentServer
{
    class Fail(int status, string text) : Exception(text) { public int Status = status; }

    public class Role { public string Name { get; set; } = ""; public List<string> Perms { get; set; } = new(); }
    public class Agent
    {
        public long Id { get; set; } public string Name { get; set; } = ""; public string Email { get; set; } = "";
        public string Password { get; set; } = ""; public string Role { get; set; } = "agent";
        public bool Code { get; set; } public bool Active { get; set; } = true;
        internal bool Offline = true; internal long Seen; internal string? Pending; internal long PendingAt;
    }
    public class Signup
    {
        public long Id { get; set; } public string Name { get; set; } = ""; public string Email { get; set; } = "";
        public string Password { get; set; } = ""; public long CreatedAt { get; set; }
    }
    public class Template { public long Id { get; set; } public string Title { get; set; } = ""; public string Body { get; set; } = ""; }
    public class Hours { public int From { get; set; } = 9; public int To { get; set; } = 19; public List<int> Days { get; set; } = new() { 1, 2, 3, 4, 5 }; }
    public class Data
    {
        public string Company { get; set; } = ""; public long WaitMinutes { get; set; } = 5; public Hours Hours { get; set; } = new();
        public Dictionary<string, Role> Roles { get; set; } = new(); public List<Agent> Agents { get; set; } = new();
        public List<Signup> Signups { get; set; } = new(); public List<Template> Templates { get; set; } = new();
    }
    public class Conv
    {
        public long Id { get; set; } public string Status { get; set; } = "open"; public string Channel { get; set; } = "web";
        public string Name { get; set; } = ""; public string Email { get; set; } = ""; public string Phone { get; set; } = "";
        public string Country { get; set; } = ""; public string Lang { get; set; } = "";
        public long CreatedAt { get; set; } public long UpdatedAt { get; set; } public long LastCustomerAt { get; set; }
        public long LastAgentAt { get; set; } public long WindowNoticeAt { get; set; }
        public bool WindowOpen => Channel == "web" || Clock() - LastCustomerAt < Day;
        public long AssignedTo { get; set; } public long TransferredBy { get; set; } public string LastPreview { get; set; } = "";
        public string PageUrl { get; set; } = ""; public List<Dictionary<string, string>> Answers { get; set; } = new();
    }
    public class Msg
    {
        public long Id { get; set; } public long ConversationId { get; set; } public string Direction { get; set; } = "in";
        public string Body { get; set; } = ""; public string Translated { get; set; } = ""; public string Lang { get; set; } = "";
        public string MediaUrl { get; set; } = ""; public string MediaType { get; set; } = ""; public string MediaName { get; set; } = "";
        public long AgentId { get; set; } public long CreatedAt { get; set; } public long ChangedAt { get; set; } public long Deleted { get; set; }
        public string SendStatus { get; set; } = ""; public string SendError { get; set; } = "";
    }
    class Req
    {
        public HttpContext H = null!; public Agent Me = null!; public JsonElement Body; public IFormCollection? Form;
        public long Id => long.TryParse(H.Request.RouteValues["id"]?.ToString(), out var n) ? n : 0;
        public string S(string k) => Body.ValueKind == JsonValueKind.Object && Body.TryGetProperty(k, out var v)
            ? (v.ValueKind == JsonValueKind.String ? v.GetString()! : v.ValueKind is JsonValueKind.Null ? "" : v.ToString()).Trim() : "";
        public long L(string k) => long.TryParse(S(k), out var n) ? n : 0;
        public bool B(string k) => S(k) is "true" or "True" or "1";
    }

    const long Day = 86400000;
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly object gate = new();
    static long last, nextId = 1000;
    static Data data = new();
    static readonly Dictionary<string, long> tokens = new();
    static readonly List<Conv> convs = new();
    static readonly List<Msg> msgs = new();
    static readonly List<(long Conv, long At)> deleted = new();
    static readonly Dictionary<(long Conv, long By), long> typing = new();
    static readonly Dictionary<long, (string Name, byte[] Bytes)> files = new();
    static string updates = "updates";

    // Every event gets its own millisecond, so "changed after since" never misses one.
    static long Clock() => last = Math.Max(last + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

    public static void Map(WebApplication app)
    {
        var file = app.Configuration["agents"] ?? Path.Combine(AppContext.BaseDirectory, "agent", "agents.json");
        data = JsonSerializer.Deserialize<Data>(File.ReadAllText(file), Json)!;
        updates = app.Configuration["updates"] ?? "updates";
        nextId = data.Agents.Select(a => a.Id).Concat(data.Signups.Select(s => s.Id)).Concat(data.Templates.Select(t => t.Id)).Append(1000).Max();

        On(app, "POST", "/auth/login", Login, false);
        On(app, "POST", "/auth/logout", r => { tokens.Remove(Bearer(r.H)); r.Me.Offline = true; return new { ok = true }; });
        On(app, "GET", "/me", r => new { agent = View(r.Me) });
        On(app, "POST", "/me/offline", r => { r.Me.Offline = true; return new { ok = true }; });
        On(app, "GET", "/sync", Sync);
        On(app, "POST", "/conversations/{id}/accept", Accept);
        On(app, "POST", "/conversations/{id}/resolve", r => SetStatus(r, "resolved", "Resuelta por "));
        On(app, "POST", "/conversations/{id}/reopen", r => SetStatus(r, "open", "Reabierta por "));
        On(app, "POST", "/conversations/{id}/transfer", Transfer);
        On(app, "POST", "/conversations/{id}/email", Email);
        On(app, "POST", "/conversations/{id}/typing", r => { Find(r.Id); Typing(r.Id, r.Me.Id, r.B("typing")); return new { ok = true }; });
        On(app, "DELETE", "/conversations/{id}", DeleteConv);
        On(app, "GET", "/conversations/{id}/thread", r =>
        {
            var c = Find(r.Id);
            var ids = Person(c).Select(x => x.Id).ToHashSet();
            return new { conversations = convs.Where(x => ids.Contains(x.Id)), messages = msgs.Where(m => ids.Contains(m.ConversationId)) };
        });
        On(app, "GET", "/conversations/{id}/messages", r => Messages(Find(r.Id)));
        On(app, "GET", "/conversations/{id}/history", r =>
        {
            var c = Find(r.Id);
            return new { history = Person(c).Where(x => x != c && x.Status != "open").OrderByDescending(x => x.CreatedAt).Select(x => new
            {
                x.Id, x.Channel, x.Status, x.CreatedAt, x.UpdatedAt, x.AssignedTo, agent = NameOf(x.AssignedTo),
                subject = msgs.FirstOrDefault(m => m.ConversationId == x.Id && m.Direction == "in")?.Body ?? ""
            }) };
        });
        On(app, "POST", "/conversations/{id}/messages", r =>
        {
            if (r.S("body") == "") throw new Fail(400, "Escribe un mensaje.");
            var c = Find(r.Id);
            return new { conversation = c, message = Send(r, c, r.S("body"), "") };
        });
        On(app, "POST", "/conversations/{id}/files", Upload);
        On(app, "POST", "/messages/{id}", EditMsg);
        On(app, "DELETE", "/messages/{id}", DeleteMsg);
        On(app, "GET", "/templates", r => new { templates = data.Templates });
        On(app, "POST", "/templates", r => SaveTemplate(r, new Template { Id = ++nextId }));
        On(app, "POST", "/templates/{id}", r => SaveTemplate(r, data.Templates.FirstOrDefault(t => t.Id == r.Id)
            ?? throw new Fail(404, "La plantilla ya no existe.")));
        On(app, "DELETE", "/templates/{id}", r =>
        {
            Need(r.Me, "templates");
            if (data.Templates.RemoveAll(t => t.Id == r.Id) == 0) throw new Fail(404, "La plantilla ya no existe.");
            return new { templates = data.Templates };
        });
        On(app, "POST", "/signups", NewSignup, false);
        On(app, "POST", "/signups/{id}", Decide);
        On(app, "POST", "/customer/messages", CustomerMessage, false);
        On(app, "POST", "/customer/typing", r => { Find(r.L("id")); Typing(r.L("id"), 0, r.B("typing")); return new { ok = true }; }, false);
        On(app, "GET", "/customer/messages", r =>
        {
            var c = Find(long.TryParse(r.H.Request.Query["id"], out var n) ? n : 0);
            return new { conversation = c, messages = msgs.Where(m => m.ConversationId == c.Id && m.Direction != "system"),
                typing = typing.Any(t => t.Key.Conv == c.Id && t.Key.By != 0 && Clock() - t.Value < 6000) };
        }, false);
        app.MapGet("/files/{id}/{name}", (long id, string name) =>
        {
            lock (gate)
                return files.TryGetValue(id, out var f) ? Results.File(f.Bytes, Mime(f.Name), f.Name) : Results.Json(Error("Archivo no encontrado"), Json, statusCode: 404);
        });
        On(app, "GET", "/updates/latest", r =>
        {
            var f = Latest();
            if (f == null) return new { version = "", name = "", size = 0L, sha256 = "", url = "" };
            return new { version = f.Value.Version.ToString(), name = f.Value.File.Name, size = f.Value.File.Length,
                sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(f.Value.File.FullName))),
                url = Base(r.H) + "/updates/file/" + Uri.EscapeDataString(f.Value.File.Name) };
        }, false);
        app.MapGet("/updates/file/{name}", (string name) =>
        {
            var f = Releases().FirstOrDefault(x => x.File.Name == name).File;
            return f != null ? Results.File(f.FullName, "application/octet-stream", f.Name) : Results.Json(Error("Versión no encontrada"), Json, statusCode: 404);
        });
        app.MapFallback(() => Results.Json(Error("Ruta no encontrada"), Json, statusCode: 404));
    }

    // Runs a handler under the one lock, with the body parsed and the agent signed in (unless auth is false).
    static void On(WebApplication app, string method, string path, Func<Req, object> handler, bool auth = true) =>
        app.MapMethods(path, new[] { method }, async (HttpContext h) =>
        {
            var r = new Req { H = h };
            if (h.Request.ContentType?.StartsWith("multipart/") == true) r.Form = await h.Request.ReadFormAsync();
            else
            {
                var text = await new StreamReader(h.Request.Body).ReadToEndAsync();
                try { r.Body = text.Trim() == "" ? default : JsonSerializer.Deserialize<JsonElement>(text); }
                catch (JsonException) { return Results.Json(Error("JSON no válido"), Json, statusCode: 400); }
            }
            try
            {
                lock (gate)
                {
                    if (auth)
                    {
                        if (!tokens.TryGetValue(Bearer(h), out var id) || data.Agents.FirstOrDefault(a => a.Id == id && a.Active) is not { } me)
                            throw new Fail(401, "La sesión no es válida. Vuelve a entrar.");
                        r.Me = me; me.Seen = Clock();
                    }
                    // Serialised under the lock: the handlers hand back live, lazily filtered state.
                    return Results.Content(JsonSerializer.Serialize(handler(r), Json), "application/json; charset=utf-8");
                }
            }
            catch (Fail f) { return Results.Json(Error(f.Message), Json, statusCode: f.Status); }
        });

    static object Error(string text) => new { error = text, message = text };
    static string Bearer(HttpContext h) => h.Request.Headers.Authorization.ToString() is var v && v.StartsWith("Bearer ") ? v[7..].Trim() : "";
    static string Base(HttpContext h) => h.Request.Scheme + "://" + h.Request.Host;
    static Conv Find(long id) => convs.FirstOrDefault(c => c.Id == id) ?? throw new Fail(404, "La conversación ya no existe.");
    static string NameOf(long id) => data.Agents.FirstOrDefault(a => a.Id == id)?.Name ?? "";
    static bool Can(Agent a, string perm) => data.Roles.TryGetValue(a.Role, out var r) && r.Perms.Contains(perm);
    static void Need(Agent a, string perm) { if (!Can(a, perm)) throw new Fail(403, "Tu rol no permite esta acción."); }
    static bool Online(Agent a) => !a.Offline && tokens.ContainsValue(a.Id) && Clock() - a.Seen < 30000;
    static object View(Agent a) => new
    {
        id = a.Id, name = a.Name, email = a.Email, role = a.Role, role_name = data.Roles.GetValueOrDefault(a.Role)?.Name ?? "",
        perms = data.Roles.GetValueOrDefault(a.Role)?.Perms ?? new(), active = a.Active ? 1 : 0, online = Online(a)
    };
    static object SignupList() => data.Signups.Select(s => new { id = s.Id, name = s.Name, email = s.Email, created_at = s.CreatedAt });
    static object Messages(Conv c) => new { conversation = c, messages = msgs.Where(m => m.ConversationId == c.Id) };
    static IEnumerable<Conv> Person(Conv c) => convs.Where(x => x == c || (c.Email != "" && x.Email == c.Email) || (c.Phone != "" && x.Phone == c.Phone));

    static object Login(Req r)
    {
        var a = data.Agents.FirstOrDefault(x => x.Email.Equals(r.S("email"), StringComparison.OrdinalIgnoreCase));
        if (a == null || a.Password != r.S("password"))
        {
            if (data.Signups.Any(s => s.Email.Equals(r.S("email"), StringComparison.OrdinalIgnoreCase) && s.Password == r.S("password")))
                throw new Fail(403, "Tu cuenta está pendiente de aprobación.");
            throw new Fail(401, "Correo o contraseña incorrectos.");
        }
        if (!a.Active) throw new Fail(403, "Tu cuenta está desactivada.");
        if (a.Code)
        {
            string code = r.S("code");
            if (a.Pending == null || Clock() - a.PendingAt > 600000)
            {
                a.Pending = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(); a.PendingAt = Clock();
                Console.WriteLine($"[correo] Para: {a.Email} · Asunto: Código de acceso · Tu código es {a.Pending}");
                throw new Fail(428, "Te hemos enviado un código por correo a " + a.Email + ". Escríbelo aquí:");
            }
            if (code != a.Pending) throw new Fail(428, code == "" ? "Escribe el código que te hemos enviado a " + a.Email + ":" : "El código no es correcto. Vuelve a escribirlo:");
            a.Pending = null;
        }
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
        tokens[token] = a.Id; a.Offline = false; a.Seen = Clock();
        return new { token, agent = View(a) };
    }

    static object Sync(Req r)
    {
        long.TryParse(r.H.Request.Query["since"], out var since);
        r.Me.Offline = false;
        var now = Clock();
        foreach (var k in typing.Where(t => now - t.Value > 6000).Select(t => t.Key).ToList()) typing.Remove(k);
        return new
        {
            now, agent = View(r.Me), wait_minutes = data.WaitMinutes, business_open = BusinessOpen(),
            conversations = convs.Where(c => c.UpdatedAt > since), messages = msgs.Where(m => Math.Max(m.CreatedAt, m.ChangedAt) > since),
            deleted = deleted.Where(d => d.At > since).Select(d => d.Conv), agents = data.Agents.Select(View),
            typing = typing.Keys.Select(t => new { id = t.Conv, by = t.By }),
            signups = Can(r.Me, "signups") ? SignupList() : Array.Empty<object>()
        };
    }

    static bool BusinessOpen() =>
        DateTime.Now is var t && data.Hours.Days.Contains((int)t.DayOfWeek) && t.Hour >= data.Hours.From && t.Hour < data.Hours.To;

    static void Typing(long conv, long by, bool on) { if (on) typing[(conv, by)] = Clock(); else typing.Remove((conv, by)); }

    static Msg Add(Conv c, string direction, string body, long agent = 0)
    {
        var m = new Msg { Id = ++nextId, ConversationId = c.Id, Direction = direction, Body = body, AgentId = agent, CreatedAt = Clock(), Lang = c.Lang };
        msgs.Add(m);
        c.UpdatedAt = m.CreatedAt;
        if (direction is "in" or "out") c.LastPreview = body;
        return m;
    }

    static object Accept(Req r)
    {
        var c = Find(r.Id);
        if (c.AssignedTo != 0 && c.AssignedTo != r.Me.Id) throw new Fail(409, NameOf(c.AssignedTo) + " ya ha aceptado esta conversación.");
        c.AssignedTo = r.Me.Id; c.TransferredBy = 0; c.UpdatedAt = Clock();
        return new { conversation = c };
    }

    static object SetStatus(Req r, string status, string note)
    {
        Need(r.Me, "resolve");
        var c = Find(r.Id);
        if (c.Status != status) { c.Status = status; Add(c, "system", note + r.Me.Name); }
        return new { conversation = c };
    }

    static object Transfer(Req r)
    {
        Need(r.Me, "transfer");
        var c = Find(r.Id);
        var to = data.Agents.FirstOrDefault(a => a.Id == r.L("agent_id") && a.Active) ?? throw new Fail(404, "Ese agente ya no existe.");
        c.AssignedTo = to.Id; c.TransferredBy = r.Me.Id;
        Add(c, "system", "Transferida de " + r.Me.Name + " a " + to.Name + (r.S("note") != "" ? ": " + r.S("note") : ""));
        return new { conversation = c };
    }

    static object Email(Req r)
    {
        Need(r.Me, "email");
        var c = Find(r.Id);
        var to = r.S("to").Split(',', ';').Select(x => x.Trim()).Where(x => x != "").ToList();
        if (to.Count == 0 || to.Count > 10) throw new Fail(400, "Entre 1 y 10 destinatarios.");
        var failed = to.Where(x => !Regex.IsMatch(x, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || x.EndsWith(".invalid", StringComparison.OrdinalIgnoreCase)).ToList();
        var sent = to.Except(failed).ToList();
        var date = DateTimeOffset.FromUnixTimeMilliseconds(c.CreatedAt).LocalDateTime.ToString("dd/MM/yyyy");
        var intro = (r.S("intro") != "" ? r.S("intro") : "Hola {nombre},\n\nTe enviamos la transcripción de tu conversación con {empresa} del {fecha}.")
            .Replace("{nombre}", c.Name).Replace("{agente}", r.Me.Name).Replace("{empresa}", data.Company).Replace("{fecha}", date);
        var lines = msgs.Where(m => m.ConversationId == c.Id && m.Deleted == 0).Select(m =>
            DateTimeOffset.FromUnixTimeMilliseconds(m.CreatedAt).LocalDateTime.ToString("dd/MM/yyyy HH:mm") + " " +
            (m.Direction == "in" ? c.Name : m.Direction == "out" ? NameOf(m.AgentId) : "·") + ": " + m.Body + (m.MediaUrl != "" ? " " + m.MediaUrl : ""));
        if (sent.Count > 0)
            Console.WriteLine($"[correo] Para: {string.Join(", ", sent)} · Asunto: Tu conversación con {data.Company}\n{intro}\n\n{string.Join("\n", lines)}\n");
        return new { sent, failed };
    }

    static object DeleteConv(Req r)
    {
        Need(r.Me, "delete");
        var c = Find(r.Id);
        convs.Remove(c);
        foreach (var m in msgs.Where(m => m.ConversationId == c.Id).ToList()) { msgs.Remove(m); files.Remove(m.Id); }
        foreach (var k in typing.Keys.Where(k => k.Conv == c.Id).ToList()) typing.Remove(k);
        deleted.Add((c.Id, Clock()));
        return new { ok = true };
    }

    // WhatsApp and Facebook deliver only within 24 h of the customer's last message; the web chat always.
    static void Deliver(Conv c, Msg m)
    {
        bool open = c.WindowOpen;
        m.SendStatus = open ? "sent" : "error";
        m.SendError = open ? "" : "Han pasado más de 24 h desde el último mensaje del cliente.";
    }

    // Sending answers the chat: an unassigned one becomes the sender's, a transfer to the sender is taken.
    static Msg Send(Req r, Conv c, string body, string type, string name = "")
    {
        if (c.AssignedTo == 0) c.AssignedTo = r.Me.Id;
        if (c.AssignedTo == r.Me.Id) c.TransferredBy = 0;
        Typing(c.Id, r.Me.Id, false);
        var m = Add(c, "out", body, r.Me.Id);
        if (type != "")
        {
            (m.MediaUrl, m.MediaType, m.MediaName) = (Base(r.H) + "/files/" + m.Id + "/" + Uri.EscapeDataString(name), type, name);
            c.LastPreview = "📎 " + name;
        }
        c.LastAgentAt = m.CreatedAt;
        Deliver(c, m);
        return m;
    }

    static object Upload(Req r)
    {
        var c = Find(r.Id);
        var f = r.Form?.Files["file"] ?? throw new Fail(400, "Falta el archivo.");
        var ext = Path.GetExtension(f.FileName).ToLowerInvariant();
        var type = Regex.IsMatch(ext, @"^\.(jpe?g|png|gif|webp)$") ? "image" : Regex.IsMatch(ext, @"^\.(mp4|3gp|mov)$") ? "video"
            : Regex.IsMatch(ext, @"^\.(mp3|ogg|m4a|aac|wav|opus)$") ? "audio"
            : Regex.IsMatch(ext, @"^\.(pdf|docx?|xlsx?|pptx?|od[tsp]|rtf|txt|csv)$") ? "document" : throw new Fail(415, "Ese tipo de archivo no se puede enviar.");
        if (f.Length > 20 << 20) throw new Fail(413, "El archivo pasa de 20 MB.");
        using var s = new MemoryStream(); f.CopyTo(s);
        var name = Path.GetFileName(f.FileName);
        var m = Send(r, c, r.Form!["body"].ToString().Trim(), type, name);
        files[m.Id] = (name, s.ToArray());
        return new { conversation = c, message = m };
    }

    static Msg Mine(Req r, out Conv c)
    {
        var m = msgs.FirstOrDefault(x => x.Id == r.Id && x.Deleted == 0) ?? throw new Fail(404, "El mensaje ya no existe.");
        c = Find(m.ConversationId);
        if (m.Direction != "out") throw new Fail(403, "Solo se pueden cambiar los mensajes enviados.");
        if (c.Channel != "web" && m.SendStatus != "error") throw new Fail(409, "Este canal no permite cambiar mensajes ya enviados.");
        return m;
    }

    static object EditMsg(Req r)
    {
        var m = Mine(r, out var c);
        if (m.AgentId != r.Me.Id) throw new Fail(403, "Solo su autor puede editarlo.");
        if (r.S("body") == "") throw new Fail(400, "Escribe un mensaje.");
        m.Body = r.S("body"); m.ChangedAt = c.UpdatedAt = Clock();
        if (c.Channel != "web") Deliver(c, m);
        return new { conversation = c, message = m };
    }

    static object DeleteMsg(Req r)
    {
        var m = Mine(r, out var c);
        if (m.AgentId != r.Me.Id) Need(r.Me, "delete");
        files.Remove(m.Id);
        m.Body = m.MediaUrl = m.MediaType = m.MediaName = "";
        m.Deleted = m.ChangedAt = c.UpdatedAt = Clock();
        return new { conversation = c, message = m };
    }

    static object SaveTemplate(Req r, Template t)
    {
        Need(r.Me, "templates");
        if (r.S("title") == "" || r.S("body") == "") throw new Fail(400, "Escribe un título y un texto.");
        t.Title = r.S("title"); t.Body = r.S("body");
        if (!data.Templates.Contains(t)) data.Templates.Add(t);
        return new { template = t, templates = data.Templates };
    }

    static object NewSignup(Req r)
    {
        if (r.S("name") == "" || r.S("email") == "" || r.S("password") == "") throw new Fail(400, "Faltan el nombre, el correo o la contraseña.");
        if (data.Agents.Any(a => a.Email.Equals(r.S("email"), StringComparison.OrdinalIgnoreCase)) ||
            data.Signups.Any(s => s.Email.Equals(r.S("email"), StringComparison.OrdinalIgnoreCase)))
            throw new Fail(409, "Ya hay una cuenta con ese correo.");
        var s = new Signup { Id = ++nextId, Name = r.S("name"), Email = r.S("email"), Password = r.S("password"), CreatedAt = Clock() };
        data.Signups.Add(s);
        return new { signup = new { id = s.Id, name = s.Name, email = s.Email, created_at = s.CreatedAt } };
    }

    static object Decide(Req r)
    {
        Need(r.Me, "signups");
        var s = data.Signups.FirstOrDefault(x => x.Id == r.Id) ?? throw new Fail(404, "Esta solicitud ya no está pendiente.");
        if (r.S("action") is not ("enable" or "reject")) throw new Fail(400, "Acción desconocida.");
        data.Signups.Remove(s);
        if (r.S("action") == "enable") data.Agents.Add(new Agent { Id = ++nextId, Name = s.Name, Email = s.Email, Password = s.Password });
        return new { signups = SignupList() };
    }

    static object CustomerMessage(Req r)
    {
        string channel = r.S("channel") == "" ? "web" : r.S("channel"), email = r.S("email"), phone = r.S("phone");
        if (channel is not ("web" or "whatsapp" or "facebook")) throw new Fail(400, "Canal desconocido.");
        if (r.S("body") == "") throw new Fail(400, "Escribe un mensaje.");
        var c = convs.Where(x => x.Channel == channel && x.Status == "open" &&
                ((email != "" && x.Email == email) || (phone != "" && x.Phone == phone) || (email == "" && phone == "" && x.Name == r.S("name"))))
            .OrderByDescending(x => x.CreatedAt).FirstOrDefault();
        bool fresh = c == null;
        if (c == null)
        {
            c = new Conv { Id = ++nextId, Channel = channel, Name = r.S("name"), Email = email, Phone = phone, Country = r.S("country"),
                Lang = r.S("lang"), PageUrl = r.S("page_url"), CreatedAt = Clock() };
            if (r.Body.TryGetProperty("answers", out var ans) && ans.ValueKind == JsonValueKind.Array)
                c.Answers = ans.EnumerateArray().Select(a => new Dictionary<string, string>
                    { ["label"] = new Req { Body = a }.S("label"), ["value"] = new Req { Body = a }.S("value") }).ToList();
            convs.Add(c);
        }
        Typing(c.Id, 0, false);
        var m = Add(c, "in", r.S("body"));
        c.LastCustomerAt = m.CreatedAt;
        if (fresh && !BusinessOpen())
            Add(c, "bot", "Ahora estamos fuera de horario. Te responderemos en cuanto volvamos.");
        return new { conversation = c, message = m };
    }

    static (FileInfo File, Version Version)? Latest() => Releases().OrderByDescending(x => x.Version).Cast<(FileInfo, Version)?>().FirstOrDefault();

    static IEnumerable<(FileInfo File, Version Version)> Releases() =>
        !Directory.Exists(updates) ? [] : new DirectoryInfo(updates).GetFiles("*.exe")
            .Select(f => (f, Regex.Match(f.Name, @"-v?(\d+(\.\d+){1,3})\.exe$", RegexOptions.IgnoreCase)))
            .Where(x => x.Item2.Success).Select(x => (x.f, Version.Parse(x.Item2.Groups[1].Value)));

    static string Mime(string name) => new FileExtensionContentTypeProvider().TryGetContentType(name, out var t) ? t : "application/octet-stream";
}
