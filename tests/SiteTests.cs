/*
 * End-to-end xUnit tests that drive a running site over HTTP and SignalR long polling, then check
 * its answers, its SQLite database and its files on disk. Site acts as one browser with its own
 * cookie jar. Student registers and signs in a fresh account, and Live opens a PostHub connection
 * with that browser's cookies, so hub calls act as that student. Live queues the named hub
 * callbacks, and Next drains that queue until it finds a match. All tests share one server and
 * database, so each one makes fresh random logins.
 */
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
    public readonly CookieContainer Cookies = new CookieContainer();
    public readonly HttpClient Http;

    /// <summary>
    /// Redirects are not followed, so tests can read the Location header, for example /Home/Index1
    /// after a good sign-in.
    /// </summary>
    public Site() => Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };

    /// <summary>
    /// Returns the body whatever the status code, so callers that care about the status use Http
    /// directly.
    /// </summary>
    public async Task<string> Get(string path) => await (await Http.GetAsync(path)).Content.ReadAsStringAsync();

    public async Task<HttpResponseMessage> Post(string path, params (string name, string value)[] fields) =>
        await Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.name, f.value))));

    // Posts one file (and any fields) as multipart form data.
    public async Task<HttpResponseMessage> Send(string path, string field, string fileName, byte[] bytes, params (string name, string value)[] fields)
    {
        // The collection initializer calls Add(content, name, fileName), which makes the file part
        // come first in the form.
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), field, fileName } };
        foreach (var f in fields)
            form.Add(new StringContent(f.value), f.name);
        return await Http.PostAsync(path, form);
    }

    public async Task<string> Upload(string path, string field, string fileName, byte[] bytes, params (string name, string value)[] fields) =>
        await (await Send(path, field, fileName, bytes, fields)).Content.ReadAsStringAsync();

    // Runs sqlite3 on the served database and answers what it prints.
    public static string Sql(string script)
    {
        // sqlite3 reads the script from standard input. Closing that input ends the session, and
        // reading all output before WaitForExit keeps a full pipe from blocking the process.
        var sql = Process.Start(new ProcessStartInfo("sqlite3", $"{Root}/App_Data/SSN.db") { RedirectStandardInput = true, RedirectStandardOutput = true });
        sql.StandardInput.Write(script);
        sql.StandardInput.Close();
        var output = sql.StandardOutput.ReadToEnd();
        sql.WaitForExit();
        return output;
    }

    /// <summary>
    /// Appends the first 8 hex digits of a new GUID, so "feed" becomes something like
    /// "feed1a2b3c4d". Repeated runs on the same database then don't collide on a login.
    /// </summary>
    public static string Login(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// The display name is "N" plus the login, which a group test later relies on. The password is
    /// always "pw".
    /// </summary>
    public static string Register(string login) => $"/Home/Check_User?User={login}&name=N{login}&pass=pw&email={login}@x&btn=Student";

    // The id that Search_Users shows for a login.
    public async Task<long> Id(string login) =>
        long.Parse(((string)JArray.Parse(await Get("/Home/Search_Users?name=" + login)).Single()).Split(',')[2]);

    // Registers a new student, signs in and returns the student's id.
    public static async Task<(Site, long)> Student(string prefix)
    {
        var site = new Site();
        var login = Login(prefix);
        // Check_User answers "true" when it creates the account.
        Assert.Equal("true", await site.Get(Register(login)));
        var signIn = await site.Post("/Home/Login1", ("Login", login), ("Pass", "pw"));
        // A good sign-in redirects to /Home/Index1, and a failed one redirects to "/".
        Assert.Equal("/Home/Index1", signIn.Headers.Location.ToString());
        return (site, await site.Id(login));
    }
}

// A SignalR client on PostHub, signed in as the site's student, that records what the hub sends it.
public class Live : IDisposable
{
    public readonly HubConnection Connection = new HubConnection(Site.Url);
    public readonly IHubProxy Hub;
    /// <summary>
    /// Hub callback threads add to this queue and Next takes from it. The method name is kept
    /// because one queue serves every subscribed method.
    /// </summary>
    readonly BlockingCollection<(string, JToken[])> received = new BlockingCollection<(string, JToken[])>();

    public Live(Site site, params string[] methods)
    {
        // Must be set before Start so that negotiate and every poll carry this browser's session
        // cookie.
        Connection.CookieContainer = site.Cookies;
        Hub = Connection.CreateHubProxy("PostHub");
        // Only the methods named here are recorded. Callbacks for any other method are not queued.
        foreach (var m in methods)
            Hub.Subscribe(m).Received += args => received.Add((m, args.ToArray()));
        // Blocks until the connection is up, so the hub calls that follow have a live connection.
        Connection.Start(new LongPollingTransport()).Wait();
    }

    // The next call of `method` the hub made to this client that matches.
    public JToken[] Next(string method, Func<JToken[], bool> match = null)
    {
        // Calls that don't match are taken and dropped, so a later Next can't see them. The 20 s
        // limit restarts with each arrival, so a stream of unmatched calls can make Next wait
        // longer than 20 s in total.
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
        // The default route sends "/" to Home/Login, so both pages show the same sign-in form.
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
        var (site, id) = await Site.Student("feed");
        var (otherSite, other) = await Site.Student("feed");
        // Each student gets a separate connection, so the test can check both what the author gets
        // back and what others get.
        using (var writer = new Live(site, "addPost", "loadPosts"))
        using (var reader = new Live(otherSite, "newPost", "newComment", "newNotification"))
        {
            var text = "hello " + Guid.NewGuid();
            await writer.Hub.Invoke("AddPost", new { Message = text, PostedBy = other }); // the hub takes the writer from the sign-in
            var post = writer.Next("addPost")[0];
            // postedby is the writer's id even though the call passed the other student's id.
            Assert.Equal((text, id), ((string)post["message"], (long)post["postedby"]));
            Assert.Equal(text, (string)reader.Next("newPost")[0]["message"]);
            // Only proves that the notification arrives, and drains it from the queue.
            reader.Next("newNotification");

            // The typed Invoke returns the hub method's own return value, not a callback.
            var comment = await writer.Hub.Invoke<JObject>("AddComment", new { PostId = (int)post["postid"], CommentedBy = other, Message = "nice" });
            Assert.Equal(("nice", id), ((string)comment["commentmessage"], (long)comment["commentby"]));
            // The second argument of newComment is the post id.
            Assert.Equal((int)post["postid"], (int)reader.Next("newComment")[1]);

            await writer.Hub.Invoke("GetPosts");
            // The GUID in the text makes this post unique among all posts listed.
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
        // Check_Login answers "true" or "false" instead of redirecting like Login1.
        Assert.Equal("true", await site.Get($"/Home/Check_Login?User={login}&Pass=pw&Btn=Student"));
        var id = await site.Id(login);
        // Registration creates an image for the student under Students/{id}/Image.
        Assert.True(File.Exists($"{Site.Root}/Students/{id}/Image/{id}.jpg"));
        // Binds the id as a sqlite3 parameter and checks that the stored password is not the plain
        // "pw".
        Assert.NotEqual("pw", Site.Sql($".parameter set :i {id}\nSELECT Pass FROM Students WHERE Id = :i;\n").Trim());
        // Registering a taken login answers "false".
        Assert.Equal("false", await site.Get(Site.Register(login)));
    }

    [Fact]
    public async Task SignInSetsTheSessionAndWrongOrEmptyCredentialsGoBackToLogin()
    {
        var (site, id) = await Site.Student("login");
        var home = await site.Http.GetAsync("/Home/Index");
        Assert.Equal("/Home/Index1", home.Headers.Location.ToString());
        // The real login is "login" plus 8 hex digits, so checking for the prefix is enough.
        Assert.Contains("Signed in as login", await site.Get("/Home/Index1"));

        var stranger = new Site();
        // The literal "login" is not an account, because every registered login gets a suffix.
        // Both a wrong and an empty password go back to "/".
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
        // Rows are comma-separated strings. The third field is the id, which picks the other
        // student's row, and the fourth field is the friendship status.
        string Row(JArray rows) => rows.Select(r => (string)r).Single(r => r.Split(',')[2] == other.ToString());
        Assert.Equal("0", Row(JArray.Parse(await site.Get("/Home/Search_Users?name=found"))).Split(',')[3]);
        // A GET to Add_Friend leaves the status at "0", as the next assert shows.
        await site.Get("/Friend/Add_Friend?User=" + other);
        Assert.Equal("0", Row(JArray.Parse(await site.Get("/Home/Search_Users?name=found"))).Split(',')[3]);
        // Takes the anti-forgery token from the search page. It only works together with this same
        // Site's cookie, which is why the POST goes through the same client.
        var token = System.Text.RegularExpressions.Regex.Match(await site.Get("/Home/Search"), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        var added = await site.Post("/Friend/Add_Friend", ("User", other.ToString()), ("__RequestVerificationToken", token));
        Assert.Equal("true", await added.Content.ReadAsStringAsync());
        Assert.Equal("1", Row(JArray.Parse(await site.Get("/Home/Search_Users?name=found"))).Split(',')[3]);
        // A name that matches nobody still gives rows, but none of them contains a comma.
        Assert.DoesNotContain(",", string.Join("", JArray.Parse(await site.Get("/Home/Search_Users?name=nobody-" + other))));
    }
}

public class UserPagesAndGroups
{
    [Fact]
    public async Task UserPostsListOnlyThatStudentsPosts()
    {
        var (site, mine) = await Site.Student("own");
        var (theirSite, theirs) = await Site.Student("else");
        using (var live = new Live(site, "loadPosts"))
        using (var other = new Live(theirSite, "loadPosts"))
        {
            await live.Hub.Invoke("AddPost", new { Message = "mine" });
            await other.Hub.Invoke("AddPost", new { Message = "theirs" });
            // GetPosts given a student's id lists only that student's posts.
            await live.Hub.Invoke("GetPosts", mine);
            Assert.All(live.Next("loadPosts")[0], p => Assert.Equal(mine, (long)p["postedby"]));
            await other.Hub.Invoke("GetMyPosts", theirs); // its own list only, not the one asked for above
            Assert.Equal(theirs, (long)other.Next("loadPosts")[0].Single()["postedby"]);
        }
        // The public user page shows the student's image path.
        Assert.Contains("/Students/" + theirs + "/Image/" + theirs + ".jpg", await site.Get("/Home/User1?id=" + theirs));
    }

    [Fact]
    public async Task GroupsAreMadeListedPostedInAndShowTheirMembers()
    {
        var (site, id) = await Site.Student("grp");
        using (var live = new Live(site, "addGroup", "loadGroups", "loadPosts", "loadGroupMembers"))
        using (var other = new Live(new Site(), "loadGroupMembers"))
        {
            await live.Hub.Invoke("AddGroups", new { Name = "club", Privacy = "Public" });
            var group = live.Next("addGroup")[0];
            var gid = (long)group["Id"];
            // The group link has this exact form, including the doubled ampersand.
            Assert.Equal($"/Home/Groups/?id={gid}&&name=club", (string)group["Url"]);

            await site.Get("/Home/Create_Group?Name=second&Privacy=Private");
            // A signed-out Create_Group fails with a server error.
            Assert.Equal(HttpStatusCode.InternalServerError, (await new Site().Http.GetAsync("/Home/Create_Group?Name=x&Privacy=y")).StatusCode);
            await live.Hub.Invoke("GetGroups", id);
            // The newest group is listed first.
            Assert.Equal(new[] { "second", "club" }, live.Next("loadGroups")[0].Select(g => (string)g["Name"]));

            await live.Hub.Invoke("AddGroupPost", new { Message = "in the club" }, gid);
            await live.Hub.Invoke("GetGroupPosts", gid);
            var post = live.Next("loadPosts")[0].Single();
            Assert.Equal(("in the club", id), ((string)post["message"], (long)post["postedby"]));

            // Membership is inserted straight into the database with Status 1 so the members list
            // has one row.
            Site.Sql($".parameter set :g {gid}\n.parameter set :u {id}\nINSERT INTO Group_Users (Group_Id, User_Id, Status) VALUES (:g, :u, 1);\n");
            await live.Hub.Invoke("GetGroupMembers", gid);
            // Members show their display name, which Register starts with "N".
            Assert.Equal("N", ((string)live.Next("loadGroupMembers")[0].Single()["members"]).Substring(0, 1));
            // Group id 0 has no members, so the list comes back empty.
            await other.Hub.Invoke("GetGroupMembers", 0);
            Assert.Empty(other.Next("loadGroupMembers")[0]);
        }
    }
}

public class Files
{
    /// <summary>
    /// Seven bytes that every upload here writes and then compares back byte for byte.
    /// </summary>
    static readonly byte[] Bytes = { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 };

    [Fact]
    public async Task ProfileImageTakesPicturesOnly()
    {
        var (site, id) = await Site.Student("img");
        foreach (var path in new[] { "/Home/UploadFiles", "/Profile/UploadFiles" })
        {
            // Deleting first makes the read-back prove that this upload wrote the file.
            File.Delete($"{Site.Root}/Students/{id}/Image/{id}.png");
            var answer = JObject.Parse(await site.Upload(path, "file", "me.png", Bytes));
            // The answer names the stored file by the student's id, plus the original extension.
            Assert.Equal((id.ToString(), ".png"), ((string)answer["name"], (string)answer["type"]));
            Assert.Equal(Bytes, File.ReadAllBytes($"{Site.Root}/Students/{id}/Image/{id}.png"));
            // A file that is not a picture is refused, and the answer's name is "none".
            Assert.Equal("none", (string)JObject.Parse(await site.Upload(path, "file", "me.txt", Bytes))["name"]);
        }
        // Uploading while signed out gives a server error.
        Assert.Equal(HttpStatusCode.InternalServerError, (await new Site().Send("/Profile/UploadFiles", "file", "me.png", Bytes)).StatusCode); // signed out
    }

    [Fact]
    public async Task CategoriesHoldUploadedFilesForTheirOwnerOnly()
    {
        var (site, id) = await Site.Student("res");
        var (otherSite, other) = await Site.Student("res");
        var category = Site.Login("cat");
        // The other student makes a category with the same name first, so creating it again for
        // this student must still succeed.
        await otherSite.Get("/Profile/AddType?name=" + category); // the same name, another owner
        // AddType answers the name as a JSON string.
        Assert.Equal($"\"{category}\"", await site.Get("/Profile/AddType?name=" + category));
        Assert.True(Directory.Exists($"{Site.Root}/Students/{id}/Files/{category}"));
        await site.Upload("/Profile/UploadData", "file", "notes.bin", Bytes, ("data", category));
        // Uploading to a category the student never made gives a server error.
        Assert.Equal(HttpStatusCode.InternalServerError, (await site.Send("/Profile/UploadData", "file", "notes.bin", Bytes, ("data", "not made"))).StatusCode);
        Assert.Equal(Bytes, await site.Http.GetByteArrayAsync($"/Profile/Download?type={category}&Filename=notes.bin"));
        // A Filename that climbs out of the category folder is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await site.Http.GetAsync($"/Profile/Download?type={category}&Filename=../../../{other}/Image/{other}.jpg")).StatusCode);

        using (var live = new Live(site, "loadPosts"))
        {
            await live.Hub.Invoke("GetFiles", id);
            // Skips any loadPosts call whose list is empty. This student has exactly one category,
            // which holds the one upload.
            var listed = live.Next("loadPosts", a => a[0].Any())[0].Single();
            Assert.Equal((category, "notes.bin"), ((string)listed["Name"], (string)listed["Files"].Single()["FilePath"]));
            await live.Hub.Invoke("GetFiles", other);
            // The other student's single category is listed without files, because the upload went
            // into this student's folder.
            Assert.Empty(live.Next("loadPosts")[0].Single()["Files"]);
        }
    }

    [Fact]
    public async Task UploadAndDownloadPagesStoreAndListFiles()
    {
        var (site, id) = await Site.Student("up");
        await site.Get("/Profile/AddType?name=docs");
        // Home/Upload takes the file as "files0" and the category as "opt", and answers the stored
        // name as a JSON string.
        Assert.Equal("\"a.bin\"", await site.Upload("/Home/Upload", "files0", "a.bin", Bytes, ("opt", "docs")));
        Assert.Equal(Bytes, await site.Http.GetByteArrayAsync("/Home/DownloadFile?fileName=a.bin&val=docs"));
        // A file placed straight into the shared Files folder shows up with a download link on
        // both pages.
        File.WriteAllBytes($"{Site.Root}/Files/shared.txt", Bytes);
        foreach (var page in new[] { "/Home/Upload", "/Home/Download" })
            Assert.Contains("fileName=shared.txt", await site.Get(page));
    }
}
