// Shared by the websocket stand-ins (chat, relay): the one endpoint that takes websocket requests only,
// and whole text packets read from a socket.
using System.Net.WebSockets;
using System.Text;

static class Sockets
{
    public static void Map(WebApplication app, Func<WebSocket, Task> serve) =>
        app.Map("/", async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await serve(socket);
        });

    // The next whole text packet, or null once the peer closes.
    public static async Task<string?> Receive(WebSocket socket, CancellationToken token)
    {
        var buffer = new byte[4096];
        using var text = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, token);
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            text.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(text.ToArray());
    }
}
