using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;

// Drives the site that ./run test serves (SITE_URL) from a copy of the web root (SITE_ROOT) on an empty database.
public class Site
{
    public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8090";
    public static readonly string Root = Environment.GetEnvironmentVariable("SITE_ROOT") ?? "";

    // A browser: its own cookies, so its own session.
    public readonly HttpClient Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };

    public async Task<string> Get(string path) => await (await Http.GetAsync(path)).Content.ReadAsStringAsync();

    // Registers a new student, signs in and returns the student's id.
    public static async Task<(Site, long)> Student(string prefix)
    {
        var site = new Site();
        var login = prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        Assert.Equal("true", await site.Get($"/Home/Check_User?User={login}&name=N{login}&pass=pw&email={login}@x&btn=Student"));
        var signIn = await site.Http.PostAsync("/Home/Login1", new FormUrlEncodedContent(new[] { KeyValuePair.Create("Login", login), KeyValuePair.Create("Pass", "pw") }));
        Assert.Contains("/Home/Index1", signIn.Headers.Location.ToString());
        var found = JArray.Parse(await site.Get("/Home/Search_Users?name=" + login));
        return (site, long.Parse(((string)found.Single()).Split(',')[2]));
    }
}

// A SignalR client on PostHub that records what the hub sends it.
public class Live : IDisposable
{
    public readonly HubConnection Connection = new HubConnection(Site.Url);
    public readonly IHubProxy Hub;
    readonly BlockingCollection<(string, JToken[])> received = new BlockingCollection<(string, JToken[])>();

    public Live(params string[] methods)
    {
        Hub = Connection.CreateHubProxy("PostHub");
        foreach (var m in methods)
            Hub.Subscribe(m).Received += args => received.Add((m, args.ToArray()));
        Connection.Start(new LongPollingTransport()).Wait();
    }

    // The next call of `method` the hub made to this client that matches.
    public JToken[] Next(string method, Func<JToken[], bool> match = null)
    {
        while (received.TryTake(out var call, TimeSpan.FromSeconds(20)))
            if (call.Item1 == method && (match == null || match(call.Item2)))
                return call.Item2;
        throw new TimeoutException(method);
    }

    public void Dispose() => Connection.Dispose();
}

public class PlainPages
{
    [Fact]
    public async Task SignInFormAndPlainPagesRender()
    {
        var site = new Site();
        foreach (var path in new[] { "/", "/Home/Login" })
            Assert.Contains("action=\"/Home/Login1\"", await site.Get(path));
        foreach (var page in new[] { "About", "Contact", "Page1" })
            Assert.Equal(HttpStatusCode.OK, (await site.Http.GetAsync("/Home/" + page)).StatusCode);
    }
}

public class LiveJobs
{
    [Fact]
    public async Task PostAndCommentReachOtherPagesAndTheFeed()
    {
        var (_, id) = await Site.Student("feed");
        using (var writer = new Live("addPost", "loadPosts"))
        using (var reader = new Live("newPost", "newComment", "newNotification"))
        {
            var text = "hello " + Guid.NewGuid();
            await writer.Hub.Invoke("AddPost", new { Message = text, PostedBy = id });
            var post = writer.Next("addPost")[0];
            Assert.Equal(text, (string)post["message"]);
            Assert.Equal(text, (string)reader.Next("newPost")[0]["message"]);
            reader.Next("newNotification");

            var comment = await writer.Hub.Invoke<JObject>("AddComment", new { PostId = (int)post["postid"], CommentedBy = id, Message = "nice" });
            Assert.Equal("nice", (string)comment["commentmessage"]);
            Assert.Equal((int)post["postid"], (int)reader.Next("newComment")[1]);

            await writer.Hub.Invoke("GetPosts");
            var listed = writer.Next("loadPosts")[0].Single(p => (string)p["message"] == text);
            Assert.Equal("nice", (string)listed["comments"].Single()["commentmessage"]);
        }
    }
}
