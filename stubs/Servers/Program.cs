// Stand-in servers for the outside services the suite's clients talk to, on loopback.
// The first argument picks one; the rest go to ASP.NET Core (for example --urls http://127.0.0.1:5080).
var name = args.FirstOrDefault() ?? "";
var app = WebApplication.CreateBuilder(args.Skip(1).ToArray()).Build();
app.UseWebSockets();
switch (name)
{
    case "relay": Relay.Map(app); break;
    case "chat": ChatServer.Map(app); break;
    case "hub": ChatsonHub.Map(app); break;
    case "agent": AgentServer.Map(app); break;
    default:
        Console.Error.WriteLine("usage: Servers <server> [--urls http://127.0.0.1:PORT]");
        return 2;
}
app.Run();
return 0;
