using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // hub callbacks go to every open connection

// Drives the site that ./run test serves (SITE_URL) from a copy of the web root (SITE_ROOT) on an empty database.
public class Site
{
    public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8090";
    public static readonly string Root = Environment.GetEnvironmentVariable("SITE_ROOT") ?? "";

    // A browser: its own cookies, so its own session.
    public readonly HttpClient Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };

    public async Task<string> Get(string path) => await (await Http.GetAsync(path)).Content.ReadAsStringAsync();

    public async Task<HttpResponseMessage> Post(string path, params (string name, string value)[] fields) =>
        await Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.name, f.value))));

    // Posts one file (and any fields) as multipart form data and answers the body.
    public async Task<string> Upload(string path, string field, string fileName, byte[] bytes, params (string name, string value)[] fields)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), field, fileName } };
        foreach (var f in fields)
            form.Add(new StringContent(f.value), f.name);
        return await (await Http.PostAsync(path, form)).Content.ReadAsStringAsync();
    }

    public static string Login(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    public static string Register(string login) => $"/Home/Check_User?User={login}&name=N{login}&pass=pw&email={login}@x&btn=Student";

    // The id that Search_Users shows for a login.
    public async Task<long> Id(string login) =>
        long.Parse(((string)JArray.Parse(await Get("/Home/Search_Users?name=" + login)).Single()).Split(',')[2]);

    // Registers a new student, signs in and returns the student's id.
    public static async Task<(Site, long)> Student(string prefix)
    {
        var site = new Site();
        var login = Login(prefix);
        Assert.Equal("true", await site.Get(Register(login)));
        var signIn = await site.Post("/Home/Login1", ("Login", login), ("Pass", "pw"));
        Assert.Contains("/Home/Index1", signIn.Headers.Location.ToString());
        return (site, await site.Id(login));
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

public class Accounts
{
    [Fact]
    public async Task RegisterStoresTheStudentWithImageFolderAndRefusesATakenLogin()
    {
        var site = new Site();
        var login = Site.Login("reg");
        Assert.Equal("true", await site.Get(Site.Register(login)));
        Assert.Equal("true", await site.Get($"/Home/Check_Login?User={login}&Pass=pw&Btn=Student"));
        var id = await site.Id(login);
        Assert.True(File.Exists($"{Site.Root}/Students/{id}/Image/{id}.jpg"));
        Assert.Equal("false", await site.Get(Site.Register(login)));
    }

    [Fact]
    public async Task SignInSetsTheSessionAndWrongOrEmptyCredentialsGoBackToLogin()
    {
        var (site, id) = await Site.Student("login");
        var home = await site.Http.GetAsync("/Home/Index");
        Assert.Contains("/Home/Index1", home.Headers.Location.ToString());
        Assert.Contains("Signed in as login", await site.Get("/Home/Index1"));

        var stranger = new Site();
        foreach (var pass in new[] { "wrong", "" })
            Assert.Equal("/", (await stranger.Post("/Home/Login1", ("Login", "login"), ("Pass", pass))).Headers.Location.ToString());
        Assert.Equal("false", await stranger.Get("/Home/Check_Login?User=login&Pass=wrong&Btn=Student"));
        Assert.Equal("false", await stranger.Get("/Home/Check_Login?User=&Pass=&Btn=Teacher"));
    }

    [Fact]
    public async Task SearchShowsFriendshipStatusThatAddFriendChanges()
    {
        var (site, _) = await Site.Student("finder");
        var (_, other) = await Site.Student("found");
        string Row(JArray rows) => rows.Select(r => (string)r).Single(r => r.Split(',')[2] == other.ToString());
        Assert.Equal("0", Row(JArray.Parse(await site.Get("/Home/Search_Users?name=found"))).Split(',')[3]);
        Assert.Equal("true", await site.Get("/Friend/Add_Friend?User=" + other));
        Assert.Equal("1", Row(JArray.Parse(await site.Get("/Home/Search_Users?name=found"))).Split(',')[3]);
        Assert.DoesNotContain(",", string.Join("", JArray.Parse(await site.Get("/Home/Search_Users?name=nobody-" + other))));
    }
}

public class UserPagesAndGroups
{
    [Fact]
    public async Task UserPostsListOnlyThatStudentsPosts()
    {
        var (site, mine) = await Site.Student("own");
        var (_, theirs) = await Site.Student("else");
        using (var live = new Live("addPost", "loadPosts"))
        {
            foreach (var id in new[] { mine, theirs })
                await live.Hub.Invoke("AddPost", new { Message = "by " + id, PostedBy = id });
            await live.Hub.Invoke("GetPosts", mine);
            Assert.All(live.Next("loadPosts", a => a[0].Any())[0], p => Assert.Equal(mine, (long)p["postedby"]));
            await live.Hub.Invoke("GetMyPosts", theirs);
            Assert.All(live.Next("loadPosts", a => a[0].Any(p => (long)p["postedby"] == theirs))[0], p => Assert.Equal(theirs, (long)p["postedby"]));
        }
        Assert.Contains("/Students/" + theirs + "/Image/" + theirs + ".jpg", await site.Get("/Home/User1?id=" + theirs));
    }

    [Fact]
    public async Task GroupsAreMadeListedPostedInAndShowTheirMembers()
    {
        var (site, id) = await Site.Student("grp");
        using (var live = new Live("addGroup", "loadGroups", "loadPosts", "loadGroupMembers"))
        {
            await live.Hub.Invoke("AddGroups", new { Name = "club", Privacy = "Public", User_Id = id });
            var group = live.Next("addGroup")[0];
            var gid = (long)group["Id"];
            Assert.Equal($"/Home/Groups/?id={gid}&&name=club", (string)group["Url"]);

            await site.Get("/Home/Create_Group?Name=second&Privacy=Private");
            await live.Hub.Invoke("GetGroups", id);
            Assert.Equal(new[] { "second", "club" }, live.Next("loadGroups")[0].Select(g => (string)g["Name"]));

            await live.Hub.Invoke("AddGroupPost", new { Message = "in the club", PostedBy = id }, gid);
            await live.Hub.Invoke("GetGroupPosts", gid);
            Assert.Equal("in the club", (string)live.Next("loadPosts", a => a[0].Any())[0].Single()["message"]);

            var sql = Process.Start(new ProcessStartInfo("sqlite3", $"{Site.Root}/App_Data/SSN.db") { RedirectStandardInput = true });
            sql.StandardInput.Write($".parameter set :g {gid}\n.parameter set :u {id}\nINSERT INTO Group_Users (Group_Id, User_Id, Status) VALUES (:g, :u, 1);\n");
            sql.StandardInput.Close();
            sql.WaitForExit();
            await live.Hub.Invoke("GetGroupMembers", gid);
            Assert.Equal("N", ((string)live.Next("loadGroupMembers")[0].Single()["members"]).Substring(0, 1));
        }
    }
}

public class Files
{
    static readonly byte[] Bytes = { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 };

    [Fact]
    public async Task ProfileImageTakesPicturesOnly()
    {
        var (site, id) = await Site.Student("img");
        foreach (var path in new[] { "/Home/UploadFiles", "/Profile/UploadFiles" })
        {
            File.Delete($"{Site.Root}/Students/{id}/Image/{id}.png");
            var answer = JObject.Parse(await site.Upload(path, "file", "me.png", Bytes));
            Assert.Equal((id.ToString(), ".png"), ((string)answer["name"], (string)answer["type"]));
            Assert.Equal(Bytes, File.ReadAllBytes($"{Site.Root}/Students/{id}/Image/{id}.png"));
            Assert.Equal("none", (string)JObject.Parse(await site.Upload(path, "file", "me.txt", Bytes))["name"]);
        }
    }

    [Fact]
    public async Task CategoriesHoldUploadedFilesForTheirOwnerOnly()
    {
        var (site, id) = await Site.Student("res");
        var (otherSite, other) = await Site.Student("res");
        var category = Site.Login("cat");
        await otherSite.Get("/Profile/AddType?name=" + category); // the same name, another owner
        Assert.Equal($"\"{category}\"", await site.Get("/Profile/AddType?name=" + category));
        Assert.True(Directory.Exists($"{Site.Root}/Students/{id}/Files/{category}"));
        await site.Upload("/Profile/UploadData", "file", "notes.bin", Bytes, ("data", category));
        Assert.Equal(Bytes, await site.Http.GetByteArrayAsync($"/Profile/Download?type={category}&Filename=notes.bin"));
        Assert.Equal(HttpStatusCode.BadRequest, (await site.Http.GetAsync($"/Profile/Download?type={category}&Filename=../../../{other}/Image/{other}.jpg")).StatusCode);

        using (var live = new Live("loadPosts"))
        {
            await live.Hub.Invoke("GetFiles", id);
            var listed = live.Next("loadPosts", a => a[0].Any())[0].Single();
            Assert.Equal((category, "notes.bin"), ((string)listed["Name"], (string)listed["Files"].Single()["FilePath"]));
            await live.Hub.Invoke("GetFiles", other);
            Assert.Empty(live.Next("loadPosts")[0].Single()["Files"]);
        }
    }

    [Fact]
    public async Task UploadAndDownloadPagesStoreAndListFiles()
    {
        var (site, id) = await Site.Student("up");
        await site.Get("/Profile/AddType?name=docs");
        Assert.Equal("\"a.bin\"", await site.Upload("/Home/Upload", "files0", "a.bin", Bytes, ("opt", "docs")));
        Assert.Equal(Bytes, await site.Http.GetByteArrayAsync("/Home/DownloadFile?fileName=a.bin&val=docs"));
        File.WriteAllBytes($"{Site.Root}/Files/shared.txt", Bytes);
        foreach (var page in new[] { "/Home/Upload", "/Home/Download" })
            Assert.Contains("fileName=shared.txt", await site.Get(page));
    }
}
