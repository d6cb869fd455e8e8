/*
 * A SignalR hub that reads and writes posts, comments, groups, file listings and group members
 * through an SSNEntities context opened for each call and disposed when the call ends. Read
 * methods load the whole table with ToList, then filter, sort and project rows in memory into
 * anonymous objects, building image URLs from a student id and image name. They push the array to
 * the calling client through loadPosts, loadGroups or loadGroupMembers. Write methods take the
 * author and timestamp from the server, never from the client. They save, then echo the result to
 * the caller and broadcast it to every other connection.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.AspNet.SignalR;
using fyp.Models;
using System.Dynamic;

namespace fyp
{
    public class PostHub : Hub
    {
        /// <summary>
        /// Creates a group owned by the signed-in user and sends it back to the caller only. Desc
        /// and Status are set to empty strings before saving, whatever the client sent.
        /// </summary>
        public void AddGroups(Group grp)
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    grp.Desc = "";
                    grp.Status = "";
                    // The identity name must parse as a long. If it does not, long.Parse throws
                    // before anything is added, so no row is written.
                    grp.User_Id = long.Parse(Context.User.Identity.Name);
                    db.Groups.Add(grp);
                    db.SaveChanges();
                    // Url is built after SaveChanges because the database assigns grp.Id during
                    // the save. It is only set on the object sent to the caller and is not saved,
                    // since no second SaveChanges follows. For Id 7 and Name "Math" it becomes
                    // "/Home/Groups/?id=7&&name=Math", with the name inserted without encoding.
                    grp.Url = "/Home/Groups/?id=" + grp.Id + "&&name=" + grp.Name;
                    Clients.Caller.addGroup(grp);
                }
                catch (Exception e)
                {
                    // The bare throw rethrows the same exception with its stack intact, so the
                    // client's invocation fails. The using block still disposes the context.
                    throw;
                }
            }
        }
        private string imgFolder = "/Images/profileimages/";
        private string defaultAvatar = "user.png";

        //This function Will load the File Sturecture when the site loads
        public void GetFiles(int id)
        {
            using (SSNEntities entities = new SSNEntities())
            {
                try
                {
                    // Picks the resource categories whose UserId equals id and sorts them by Name.
                    // Each category carries its files sorted by FilePath, keeping only the path.
                    // The inner category.Files.ToList() runs while the outer ToArray builds each
                    // object, so related files load while the context is still open. The OrderBy
                    // and Select over that list are deferred until the result is enumerated for
                    // sending.
                    var categoriesWithFiles = entities.Resources.ToList().Where(category => category.UserId == id).OrderBy(category => category.Name).Select(category => new
                    {
                        Name = category.Name,
                        Files = category.Files.ToList().OrderBy(file => file.FilePath).Select(file => new { FilePath = file.FilePath })
                    }).ToArray();
                    // File categories go out through the same loadPosts callback the post methods
                    // use. The client handler therefore receives either shape, depending on which
                    // method was invoked.
                    Clients.Caller.loadPosts(categoriesWithFiles);
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Function for displaying posts of User
        /// </summary>
        public void GetPosts(int id)
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    // Selects posts authored by id, newest first, each with its comments oldest
                    // first. Image URLs join the author id and the student's image name: PostedBy
                    // 12 with Image "a.jpg" gives "/Students/12/Image/a.jpg". Each post and
                    // comment reads its Student navigation property for the name and image.
                    var posts = db.Posts.ToList().Where(x => id == x.PostedBy).OrderByDescending(m => m.PostedDate).Select(post => new
                    {
                        message = post.Message,
                        postedby = post.PostedBy,
                        creator = post.Student.Name,
                        imageprofile = "/Students/" + post.PostedBy
                                                 + "/Image/" + post.Student.Image,
                        posteddate = post.PostedDate,
                        postid = post.PostId,
                        comments = post.PostComments.ToList().OrderBy(comment => comment.CommentedDate).Select(comment => new
                        {
                            commentby = comment.CommentedBy,
                            Commenter = comment.Student.Name,
                            commentimage = "/Students/" + comment.CommentedBy + "/Image/" + comment.Student.Image,
                            commentdate = comment.CommentedDate,
                            commentid = comment.CommentId,
                            commentmessage = comment.Message,
                            postidcomment = comment.PostId
                        })
                    }).ToArray();
                    // If the user has no posts, an empty array is still sent, so the client
                    // callback always runs on success.
                    Clients.Caller.loadPosts(posts);
                }

                catch (Exception e)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Function For displaying the home page posts
        /// </summary>
        public void GetPosts()
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    // Home feed: every post from all users and groups, in the same shape and order
                    // as the per-user overload but without a filter.
                    var posts = db.Posts.ToList().OrderByDescending(post => post.PostedDate).Select(post => new
                    {
                        message = post.Message,
                        postedby = post.PostedBy,
                        creator = post.Student.Name,
                        imageprofile = "/Students/" + post.PostedBy
                                                 + "/Image/" + post.Student.Image,
                        posteddate = post.PostedDate,
                        postid = post.PostId,
                        comments = post.PostComments.ToList().OrderBy(comment => comment.CommentedDate).Select(comment => new
                        {
                            commentby = comment.CommentedBy,
                            Commenter = comment.Student.Name,
                            commentimage = "/Students/" + comment.CommentedBy + "/Image/" + comment.Student.Image,
                            commentdate = comment.CommentedDate,
                            commentid = comment.CommentId,
                            commentmessage = comment.Message,
                            postidcomment = comment.PostId
                        })
                    }).ToArray();
                    Clients.Caller.loadPosts(posts);
                }

                catch (Exception e)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Function for collecting poss on hub request
        /// </summary>
        public void GetGroupPosts(int id)
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    // Keeps only posts whose Group_Id equals id, then applies the same
                    // newest-first ordering and projection as the other post loaders.
                    var posts = db.Posts.ToList().Where(post => post.Group_Id == id)
                                                                                    .OrderByDescending(post => post.PostedDate).Select(post => new
                                                                                    {
                                                                                        message = post.Message,
                                                                                        postedby = post.PostedBy,
                                                                                        creator = post.Student.Name,
                                                                                        imageprofile = "/Students/" + post.PostedBy
                                                                                                                 + "/Image/" + post.Student.Image,
                                                                                        posteddate = post.PostedDate,
                                                                                        postid = post.PostId,
                                                                                        comments = post.PostComments.ToList().OrderBy(comment => comment.CommentedDate).Select(comment => new
                                                                                        {
                                                                                            commentby = comment.CommentedBy,
                                                                                            Commenter = comment.Student.Name,
                                                                                            commentimage = "/Students/" + comment.CommentedBy + "/Image/" + comment.Student.Image,
                                                                                            commentdate = comment.CommentedDate,
                                                                                            commentid = comment.CommentId,
                                                                                            commentmessage = comment.Message,
                                                                                            postidcomment = comment.PostId
                                                                                        })
                                                                                    }).ToArray();
                    // Group posts use loadPosts too, so the client renders them with the same
                    // handler as the other feeds.
                    Clients.Caller.loadPosts(posts);
                }

                catch (Exception e)
                {
                    throw;
                }
            }
        }

        //Function for displaying all the members
        public void GetGroupMembers(int id)
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    // Joins every student to every Group_Users row in memory on student Id and
                    // User_Id, keeps rows for group id and sorts by student name. A student with
                    // two membership rows for the same group appears twice. The date field is the
                    // server's local time when each row is projected, not a join date. imagepath
                    // is the profile folder without the file name.
                    var members = (from a in db.Students.ToList() join b in db.Group_Users.ToList()
                                 on a.Id equals b.User_Id select new { members = a, grp = b })
                                 .Where(a => a.grp.Group_Id == id)
                                 .OrderBy(a=>a.members.Name).Select(a => new
                                    {
                                        members = a.members.Name,
                                        imageprofile = "/Students/" + a.members.Id + "/Image/" + a.members.Image,
                                        date = DateTime.Now,
                            imagepath = "/Students/" + a.members.Id + "/Image/",
                        }).ToArray();
                    // Members are sent through their own loadGroupMembers callback rather than
                    // loadPosts.
                    Clients.Caller.loadGroupMembers(members);

                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }

/// <summary>
/// Function for displaying all posts
/// </summary>
        public void GroupPosts()
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    // Sends every post, in the same shape and order as the parameterless GetPosts.
                    // No group filter is applied here, unlike GetGroupPosts.
                    var posts = db.Posts.ToList().OrderByDescending(post => post.PostedDate).Select(post => new
                    {
                        message = post.Message,
                        postedby = post.PostedBy,
                        creator = post.Student.Name,
                        imageprofile = "/Students/" + post.PostedBy
                                                 + "/Image/" + post.Student.Image,
                        posteddate = post.PostedDate,
                        postid = post.PostId,
                        comments = post.PostComments.ToList().OrderBy(comment => comment.CommentedDate).Select(comment => new
                        {
                            commentby = comment.CommentedBy,
                            Commenter = comment.Student.Name,
                            commentimage = "/Students/" + comment.CommentedBy + "/Image/" + comment.Student.Image,
                            commentdate = comment.CommentedDate,
                            commentid = comment.CommentId,
                            commentmessage = comment.Message,
                            postidcomment = comment.PostId
                        })
                    }).ToArray();
                    Clients.Caller.loadPosts(posts);
                }

                catch (Exception e)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Function for getting the groups
        /// </summary>
        public void GetGroups(int id)
        {
            using (SSNEntities entities = new SSNEntities())
            {
                try
                {

                    // Takes groups owned by user id and sorts them by Name in descending order
                    // before Take(5), so at most five are returned. Names A through G would yield
                    // G, F, E, D, C. The status field carries the Privacy column, and url uses the
                    // same format AddGroups builds.
                    var groups = entities.Groups.ToList().Where(grp => grp.User_Id == id)
                                                        .OrderByDescending(grp => grp.Name).Take(5).Select(grp => new
                                                        {
                                                            Name = grp.Name,
                                                            Id = grp.Id,
                                                            Desc = grp.Desc,
                                                            status = grp.Privacy,
                                                            User_Id = grp.User_Id,
                                                            url = "/Home/Groups/?id=" + grp.Id + "&&name=" + grp.Name
                                                        }).ToArray();
                    // Groups are pushed only to the caller through loadGroups.
                    Clients.Caller.loadGroups(groups);
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// function for loading posts of partcular users 
        /// </summary>
        public void GetMyPosts(int value)
        {
            using (SSNEntities db = new SSNEntities())
            {
                try
                {
                    // Sorting before filtering gives the same newest-first list as filtering
                    // first, because Where keeps the relative order of the rows it passes through.
                    var posts = db.Posts.ToList().OrderByDescending(post => post.PostedDate).Where(post => post.PostedBy == value).Select(post => new
                    {
                        message = post.Message,
                        postedby = post.PostedBy,
                        creator = post.Student.Name,
                        imageprofile = "/Students/" + post.PostedBy
                                                 + "/Image/" + post.Student.Image,
                        posteddate = post.PostedDate,
                        postid = post.PostId,
                        comments = post.PostComments.ToList().OrderBy(comment => comment.CommentedDate).Select(comment => new
                        {
                            commentby = comment.CommentedBy,
                            Commenter = comment.Student.Name,
                            commentimage = "/Students/" + comment.CommentedBy + "/Image/" + comment.Student.Image,
                            commentdate = comment.CommentedDate,
                            commentid = comment.CommentId,
                            commentmessage = comment.Message,
                            postidcomment = comment.PostId
                        })
                    }).ToArray();
                    Clients.Caller.loadPosts(posts);
                }

                catch (Exception e)
                {
                    throw;
                }
            }
        }

        //Function for adding Posts and notifying the other users
        public void AddPost(Post post)
        {
            // Date and author are overwritten on the server. Any PostedDate or PostedBy sent by
            // the client is ignored, and PostedDate is stored in UTC.
            post.PostedDate = DateTime.UtcNow;
            post.PostedBy = long.Parse(Context.User.Identity.Name);
            using (SSNEntities db = new SSNEntities())
            {
                db.Posts.Add(post);
                // This save assigns post.PostId, which the broadcast object below relies on.
                db.SaveChanges();
                // If no student matches the author id, sender is null and reading sender.Name
                // throws. The post has already been saved at that point, but nothing is broadcast.
                var sender = db.Students.FirstOrDefault(x => x.Id == post.PostedBy);
                var source = new
                {
                    message = post.Message,
                    postedby = post.PostedBy,
                    creator = sender.Name,
                    imageprofile = "/Students/" + post.PostedBy
                                             + "/Image/" + post.Student.Image,
                    posteddate = post.PostedDate,
                    postid = post.PostId
                };
                // Each post creates a new N_type row holding the message text. It is saved before
                // the Notification so that the generated notificationType.Id exists when it is
                // copied into n_type.
                N_type notificationType = new N_type();
                notificationType.name = "Post";
                notificationType.description = sender.Name + "Updated the status";
                db.N_type.Add(notificationType);
                db.SaveChanges();
                Notification notification = new Notification();
                notification.sender_id = post.PostedBy;
                // created_date uses local server time, whereas the post's PostedDate is UTC.
                notification.created_date = DateTime.Now;
                notification.n_type = notificationType.Id;
                notification.url = "hi";
                db.Notifications.Add(notification);
                db.SaveChanges();
                // Only the description text is sent to other clients; the notification row itself
                // is not included.
                var notified = new {
                    message=notificationType.description
                };
                // The author receives addPost while every other connection receives newPost and
                // newNotification with the same post data. The three SaveChanges calls are
                // separate, so a failure after the first leaves the post stored without a
                // notification.
                Clients.Caller.addPost(source);
                Clients.Others.newPost(source);
                Clients.Others.newNotification(notified);
            }

        }
        /// <summary>
        /// function for adding posts to the groups
        /// </summary>
        public void AddGroupPost(Post post, int id)
        {
            // Same flow as AddPost, with Group_Id taken from the id argument. No notification rows
            // are written for group posts.
            post.PostedDate = DateTime.UtcNow;
            post.PostedBy = long.Parse(Context.User.Identity.Name);
            post.Group_Id = id;
            using (SSNEntities db = new SSNEntities())
            {
                db.Posts.Add(post);
                db.SaveChanges();
                var sender = db.Students.FirstOrDefault(x => x.Id == post.PostedBy);
                var source = new
                {
                    message = post.Message,
                    postedby = post.PostedBy,
                    creator = sender.Name,
                    imageprofile = "/Students/" + post.PostedBy
                                             + "/Image/" + post.Student.Image,
                    posteddate = post.PostedDate,
                    postid = post.PostId
                };

                Clients.Caller.addPost(source);
                // Clients.Others reaches every other connection, not only members of group id, so
                // each client must decide whether to show the post.
                Clients.Others.newPost(source);
            }
        }

        /// <summary>
        /// function to add comments to the db
        /// and call other users to display newly added comments
        /// </summary>
        public object AddComment(PostComment postcomment)
        {
            // Commenter and timestamp are set on the server, overriding client values;
            // CommentedDate is stored in UTC.
            postcomment.CommentedDate = DateTime.UtcNow;
            postcomment.CommentedBy = long.Parse(Context.User.Identity.Name);
            using (SSNEntities db = new SSNEntities())
            {
                db.PostComments.Add(postcomment);
                // The save assigns CommentId so it can be included in the broadcast and the return
                // value.
                db.SaveChanges();
                // A missing student makes sender null, and sender.Name then throws after the
                // comment is already saved.
                var sender = db.Students.FirstOrDefault(x => x.Id == postcomment.CommentedBy);
                var source = new
                {
                    commentby = postcomment.CommentedBy,
                    Commenter = sender.Name,
                    commentimage = "/Students/" + postcomment.CommentedBy + "/Image/" + postcomment.Student.Image,
                    commentdate = postcomment.CommentedDate,
                    commentid = postcomment.CommentId,
                    commentmessage = postcomment.Message,
                    postidcomment = postcomment.PostId
                };
                // Mirrors the notification steps in AddPost: the type row is saved first to obtain
                // its Id, then the Notification that references it is saved.
                N_type notificationType = new N_type();
                notificationType.name = "Comment";
                notificationType.description = sender.Name + "  commented on post you are following";
                db.N_type.Add(notificationType);
                db.SaveChanges();
                Notification notification = new Notification();
                notification.sender_id = postcomment.CommentedBy;
                notification.created_date = DateTime.Now;
                notification.n_type = notificationType.Id;
                notification.url = "bye";
                db.Notifications.Add(notification);
                db.SaveChanges();
                var  notified = new
                {
                    message = notificationType.description
                };

                // Other clients receive the comment plus its PostId as a separate argument, so
                // they can attach it to the matching post.
                Clients.Others.newComment(source, postcomment.PostId);
                Clients.Others.newNotification(notified);
                // The caller gets the comment as the invocation's return value instead of a
                // callback, unlike AddPost, which uses addPost.
                return source;
            }
        }
    }
}
