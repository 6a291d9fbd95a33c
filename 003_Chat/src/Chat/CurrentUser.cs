using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Chat
{
    /// <summary>
    /// The signed-in member: whether the server made them admin, and the socket every form sends on.
    /// </summary>
    public static class CurrentUser
    {
        public static bool isAdmin;
        public static ClientWebSocket ClientWS;

        /// <summary>
        /// Reads one whole text packet. Returns null once the server closes the socket or the
        /// connection breaks.
        /// </summary>
        public static async Task<string> Receive()
        {
            var buffer = new byte[4096];
            var data = new MemoryStream();
            try
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await ClientWS.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        return null;
                    data.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
            }
            catch (WebSocketException)
            {
                return null;
            }
            return Encoding.UTF8.GetString(data.ToArray());
        }
    }
}
