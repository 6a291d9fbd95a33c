// Example for 003_Chat/src/nsChat: a chat room kept by DataChat, run outside a web server by giving each
// call an HttpContext with session state, as ASP.NET would for each request.
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using nsChat;

static class Program
{
    const string Room = "lobby";

    // Makes the current request come from the given user's session.
    static void As(string user)
    {
        var context = new HttpContext(new SimpleWorkerRequest("/", Directory.GetCurrentDirectory(), "chat.aspx", "", new StringWriter()));
        var session = new HttpSessionStateContainer(user, new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
            20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        SessionStateUtility.AddHttpSessionStateToContext(context, session);
        context.Session["UserId"] = user;
        HttpContext.Current = context;
    }

    static void Main()
    {
        var chat = new DataChat();
        As("Li");
        chat.UserCome("Li", "127.0.0.1", Room);
        As("Wang");
        chat.UserCome("Wang", "127.0.0.1", Room);
        chat.AddSay("Wang", "大家", "Hello, everyone", "black", "blue", "", Room);
        chat.AddPriSay("Wang", "Li", "Just between us", "gray", "blue", "", Room);
        foreach (var reader in new[] { "Wang", "Li", "Zhang" })
        {
            As(reader);
            Console.WriteLine("As " + reader + ":" + chat.GetSay(reader, Room).Replace("<br>", Environment.NewLine + "  "));
        }
        chat.UserGo("Li", "127.0.0.1", Room);
        As("Wang");
        Console.WriteLine("After Li left:" + chat.GetSay("Wang", Room).Replace("<br>", Environment.NewLine + "  "));
        chat.DeleteSay(Room);
        Console.WriteLine("After clearing: \"" + chat.GetSay("Wang", Room) + "\"");
    }
}
