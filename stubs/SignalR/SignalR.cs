// Stand-in for Owin, Microsoft.Owin (with its System.Web host) and the ASP.NET SignalR 2 server, which are not
// served here: what Startup and PostHub use, and a /signalr endpoint speaking the SignalR 2 long-polling protocol
// (negotiate, connect, start, send, poll, reconnect, ping, abort). Written for this project from its callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: PreApplicationStartMethod(typeof(Microsoft.Owin.OwinStartupAttribute), "Run")]

namespace Owin
{
    public interface IAppBuilder { }

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            RouteTable.Routes.Add(new SignalRRoute());
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; }

        // Before the application starts: create each startup class and run its Configuration.
        public static void Run()
        {
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
                foreach (var startup in assembly.GetCustomAttributes<OwinStartupAttribute>())
                    startup.StartupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup.StartupType), new object[] { new AppBuilder() });
        }

        class AppBuilder : global::Owin.IAppBuilder { }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public HubConnectionContext Clients { get; internal set; }
        public HubCallerContext Context { get; internal set; }
    }

    // The signed-in user of the request that calls the hub.
    public class HubCallerContext
    {
        public IPrincipal User { get; internal set; }
    }

    public class HubConnectionContext
    {
        internal HubConnectionContext(string hub, Connection caller)
        {
            Caller = new ClientProxy(hub, c => c == caller);
            All = new ClientProxy(hub, c => true);
            Others = new ClientProxy(hub, c => c != caller);
        }

        public dynamic Caller { get; }
        public dynamic All { get; }
        public dynamic Others { get; }
    }

    // Clients.<target>.<method>(args) queues {"H","M","A"} for every connection the target names.
    class ClientProxy : DynamicObject
    {
        readonly string hub;
        readonly Func<Connection, bool> target;

        public ClientProxy(string hub, Func<Connection, bool> target)
        {
            this.hub = hub;
            this.target = target;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var message = new JObject { ["H"] = hub, ["M"] = binder.Name, ["A"] = JArray.FromObject(args, Connection.Json) };
            foreach (var connection in Connection.All.Values.Where(target))
                connection.Enqueue(message);
            result = null;
            return true;
        }
    }

    class Connection
    {
        public static readonly ConcurrentDictionary<string, Connection> All = new ConcurrentDictionary<string, Connection>();
        public static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        public const int PollSeconds = 20;

        readonly List<JToken> messages = new List<JToken>();
        bool closed;

        public void Enqueue(JToken message)
        {
            lock (messages)
            {
                messages.Add(message);
                Monitor.PulseAll(messages);
            }
        }

        public void Close()
        {
            lock (messages)
            {
                closed = true;
                Monitor.PulseAll(messages);
            }
        }

        // The messages after cursor `from`, waiting up to PollSeconds for one when `wait` is set.
        public JObject Receive(int from, bool wait)
        {
            lock (messages)
            {
                if (wait && !closed && messages.Count <= from)
                    Monitor.Wait(messages, TimeSpan.FromSeconds(PollSeconds));
                return new JObject { ["C"] = messages.Count.ToString(), ["M"] = new JArray(messages.Skip(from)) };
            }
        }
    }

    class SignalRRoute : Route
    {
        static readonly Dictionary<string, Type> hubs = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
            .SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Hub)) && !t.IsAbstract)
            .ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);

        public SignalRRoute() : base("signalr/{*operation}", new Handler()) { }

        // Leaves URL generation to the MVC routes.
        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;

        class Handler : IRouteHandler, IHttpHandler
        {
            public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

            public bool IsReusable => true;

            public void ProcessRequest(HttpContext context)
            {
                var request = context.Request;
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                var operation = (string)request.RequestContext.RouteData.Values["operation"];
                JToken result;
                if (operation == "negotiate")
                {
                    // The connection token is the bare id and carries no user, unlike SignalR,
                    // whose token also holds the user name and is checked against the user of each
                    // later request.
                    var id = Guid.NewGuid().ToString();
                    // A connection leaves Connection.All only through abort, unlike SignalR, which
                    // also drops a connection once DisconnectTimeout passes without the client.
                    Connection.All[id] = new Connection();
                    // ConnectionTimeout is fixed at PollSeconds (20 s), not SignalR's default 110
                    // s. KeepAliveTimeout is null, so the client runs no keep-alive check.
                    // TryWebSockets is always false, whereas SignalR offers WebSockets where the
                    // host supports them.
                    result = JObject.FromObject(new
                    {
                        Url = request.ApplicationPath.TrimEnd('/') + "/signalr", ConnectionToken = id, ConnectionId = id,
                        KeepAliveTimeout = (double?)null, DisconnectTimeout = 30.0, ConnectionTimeout = (double)Connection.PollSeconds,
                        TryWebSockets = false, ProtocolVersion = request.QueryString["clientProtocol"], TransportConnectTimeout = 5.0, LongPollDelay = 0.0
                    });
                }
                else if (operation == "ping")
                    result = new JObject { ["Response"] = "pong" };
                else
                {
                    var token = request.QueryString["connectionToken"] ?? "";
                    if (!Connection.All.TryGetValue(token, out var connection))
                        throw new HttpException(404, "Unknown connection");
                    switch (operation)
                    {
                        case "connect":
                            result = connection.Receive(0, false);
                            result["S"] = 1;
                            break;
                        case "start":
                            result = new JObject { ["Response"] = "started" };
                            break;
                        case "poll":
                        case "reconnect":
                            result = connection.Receive(int.TryParse(form["messageId"] ?? request.QueryString["messageId"], out var from) ? from : 0, true);
                            break;
                        case "send":
                            result = Invoke(connection, JObject.Parse(form["data"]), context.User);
                            break;
                        case "abort":
                            Connection.All.TryRemove(token, out connection);
                            connection.Close();
                            return;
                        default:
                            throw new HttpException(400, "Unknown operation");
                    }
                }
                context.Response.ContentType = "application/json; charset=UTF-8";
                context.Response.Write(result.ToString(Formatting.None));
            }

            // Runs {"H","M","A","I"} on a new hub: the method of that name and argument count, arguments converted
            // to its parameter types; answers {"I","R"}, or {"I","E"} when it throws.
            static JObject Invoke(Connection connection, JObject call, IPrincipal user)
            {
                var reply = new JObject { ["I"] = call["I"] };
                try
                {
                    var type = hubs[(string)call["H"]];
                    var args = (JArray)call["A"] ?? new JArray();
                    var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .Single(m => m.Name.Equals((string)call["M"], StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
                    var hub = (Hub)Activator.CreateInstance(type);
                    hub.Clients = new HubConnectionContext(type.Name, connection);
                    hub.Context = new HubCallerContext { User = user };
                    var result = method.Invoke(hub, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType, Connection.Json)).ToArray());
                    if (method.ReturnType != typeof(void))
                        reply["R"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, Connection.Json);
                }
                catch (Exception e)
                {
                    // The exception's own message always goes back to the client, unlike SignalR,
                    // which by default sends a generic error unless detailed errors are enabled.
                    reply["E"] = (e is TargetInvocationException ? e.InnerException : e).Message;
                }
                return reply;
            }
        }
    }
}
