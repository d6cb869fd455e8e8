// The live pages' side of PostHub (long polling through jquery.signalR): posts, comments, notifications, groups.
var connection = $.hubConnection(), hub = connection.createHubProxy("postHub"), me = 0;

function live(started) {
    connection.start({ transport: "longPolling" }).done(started);
}

function postHtml(p) {
    var el = $('<div class="post"><img width="32"> <a></a> <small></small><p></p><div class="comments"></div>' +
        '<input placeholder="Comment"> <button>Comment</button></div>').attr("id", "post" + p.postid);
    el.find("img").attr("src", p.imageprofile);
    el.find("a").attr("href", "/Home/User1?id=" + p.postedby).text(p.creator);
    el.find("small").text(p.posteddate);
    el.find("p").text(p.message);
    $.each(p.comments || [], function (i, c) { el.find(".comments").append(commentHtml(c)); });
    el.find("button").click(function () {
        var box = el.find("input");
        hub.invoke("AddComment", { PostId: p.postid, CommentedBy: me, Message: box.val() }).done(function (c) {
            el.find(".comments").append(commentHtml(c));
            box.val("");
        });
    });
    return el;
}

function commentHtml(c) {
    return $("<p>").append($("<a>").attr("href", "/Home/User1?id=" + c.commentby).text(c.Commenter), $("<span>").text(": " + c.commentmessage));
}

function groupHtml(g) {
    return $("<li>").append($("<a>").attr("href", g.url || g.Url).text(g.Name));
}

// A page with posts: the hub's post callbacks, then `started` once connected.
function feed(started) {
    hub.on("loadPosts", function (posts) {
        $("#posts").empty().append($.map(posts, postHtml));
    });
    hub.on("addPost", function (p) { $("#posts").prepend(postHtml(p)); });
    hub.on("newPost", function (p) { $("#posts").prepend(postHtml(p)); });
    hub.on("newComment", function (c, postId) { $("#post" + postId + " .comments").append(commentHtml(c)); });
    hub.on("newNotification", function (n) { $("#notifications").prepend($("<li>").text(n.message)); });
    hub.on("loadGroups", function (groups) { $("#groups").empty().append($.map(groups, groupHtml)); });
    hub.on("addGroup", function (g) { $("#groups").prepend(groupHtml(g)); });
    hub.on("loadGroupMembers", function (users) {
        $("#members").empty().append($.map(users, function (u) { return $("<li>").text(u.members); }));
    });
    live(started);
}

function post(groupId) {
    var p = { Message: $("#message").val(), PostedBy: me };
    (groupId ? hub.invoke("AddGroupPost", p, groupId) : hub.invoke("AddPost", p)).done(function () { $("#message").val(""); });
}

// Sends form data (fields and files) with XHR and hands the JSON answer to `done`.
function upload(data, url, done) {
    $.ajax({ url: url, type: "POST", data: data, processData: false, contentType: false, dataType: "json" })
        .done(done).fail(function () { alert("The upload failed."); });
    return false;
}
