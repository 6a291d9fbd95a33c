// Stand-in for the chat app's websocket relay (the app's own server is not to be had). Each socket joins the
// session key of its first packet; every later packet with a message goes, as it came, to all members of that
// key, the sender included. Names and messages stay encrypted: the relay never reads them.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

static class Relay
{
    class Member
    {
        public required WebSocket Socket;
        public required string Key;
        public readonly SemaphoreSlim Sending = new(1);
    }

    static readonly ConcurrentDictionary<Member, bool> members = new();
    static CancellationToken stopping;

    public static void Map(WebApplication app)
    {
        stopping = app.Lifetime.ApplicationStopping;
        Sockets.Map(app, Serve);
    }

    static async Task Serve(WebSocket socket)
    {
        Member? member = null;
        try
        {
            string? packet;
            while ((packet = await Sockets.Receive(socket, stopping)) != null)
            {
                using var json = JsonDocument.Parse(packet);
                if (member == null)
                {
                    member = new Member { Socket = socket, Key = json.RootElement.GetProperty("key").ToString() };
                    members[member] = true;
                }
                else if (json.RootElement.TryGetProperty("message", out _))
                {
                    foreach (var other in members.Keys.Where(m => m.Key == member.Key))
                        await Send(other, packet);
                }
            }
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (OperationCanceledException)
        {
            // The relay is stopping: the socket is dropped and its member sees the connection close.
        }
        catch (Exception e) when (e is WebSocketException or JsonException or KeyNotFoundException)
        {
            Console.Error.WriteLine("relay: " + e.Message);
        }
        finally
        {
            if (member != null)
                members.TryRemove(member, out _);
        }
    }

    static async Task Send(Member member, string packet)
    {
        await member.Sending.WaitAsync();
        try
        {
            if (member.Socket.State == WebSocketState.Open)
                await member.Socket.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
            // The member has gone; its own loop removes it.
        }
        finally
        {
            member.Sending.Release();
        }
    }
}
