/*
 * Runs the Facebook models against an HTTP server on loopback whose address is placed in the Graph
 * URL environment variable. The constructor sets that variable and the static dashboardXml token
 * list, and Dispose closes the server and restores both. Each test fills Answers by path and
 * starts its calls through Run. Run installs a dispatcher-backed SynchronizationContext so
 * completions queue on the test thread, then pumps until a condition holds. Requests then shows
 * the exact method, URL and body each call sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Common.Library;
using Facebook;
using Facebook.Models;
using Facebook.Resource;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The Facebook dashboard's models against a Graph address served on loopback by the test (FACEBOOK_GRAPH_URL).
    /// DashboardNewsFeedModel, DashboardGroupModel and the Dashboard.XML / SNSGroup.XML serializers cannot be made under
    /// Mono (EntitySerializer names EntityConfig, whose Color[] field needs PresentationCore): the feed, posting and the
    /// token are tested through FacebookCommonModel, which those models call.
    /// </summary>
    public class FacebookDashboardTests : IDisposable
    {
        /// <summary>
        /// The environment variable and the static dashboardXml are process-wide, so their earlier
        /// values are kept here for Dispose.
        /// </summary>
        private readonly string previousGraphUrl = Environment.GetEnvironmentVariable(FacebookClient.GraphUrlVariable);
        private readonly XmlDashboardroot previousDashboardXml = FacebookCommonModel.dashboardXml;
        private readonly GraphServer graph = new GraphServer();

        public FacebookDashboardTests()
        {
            // Every request in these tests goes to graph.Url. The Facebook token comes second in
            // the list, yet requests carry fb-token, so the token is picked by SNSName and not by
            // position.
            Environment.SetEnvironmentVariable(FacebookClient.GraphUrlVariable, graph.Url);
            // Dashboard.XML as DashboardBaseViewModel.Loaded reads it: one entry per SNS.
            FacebookCommonModel.dashboardXml = new XmlDashboardroot
            {
                List = new List<EntityDashboard>
                {
                    new EntityDashboard { SNSName = "Twitter", AC_Token = "other-token" },
                    new EntityDashboard { SNSName = "Facebook", AC_Token = "fb-token" },
                },
            };
        }

        /// <summary>
        /// Closing the listener makes GetContext throw in Serve, which ends the background thread;
        /// the statics are restored afterwards.
        /// </summary>
        public void Dispose()
        {
            graph.Dispose();
            FacebookCommonModel.dashboardXml = previousDashboardXml;
            Environment.SetEnvironmentVariable(FacebookClient.GraphUrlVariable, previousGraphUrl);
        }

        [Fact]
        public void FeedIsReadWithItsCommentsAndLikes_UsingTheFacebookToken()
        {
            // One post with one nested comment and two likes; the test walks from data[0] down to
            // each of them.
            graph.Answers["/me/home"] = "{\"data\":[{\"id\":\"1_2\",\"message\":\"hi\","
                + "\"comments\":{\"data\":[{\"id\":\"c1\",\"message\":\"nice\",\"from\":{\"name\":\"Bo\"}}]},"
                + "\"likes\":{\"data\":[{\"id\":\"u7\"},{\"id\":\"u8\"}]}}]}";
            var model = new FacebookCommonModel();
            FacebookApiEventArgs completed = null;
            // Subscribed before Run, so the event raised through the installed context sets
            // completed on this thread.
            model.client.GetCompleted += (s, e) => completed = e;

            Run(model.GetUserfeed, () => completed != null);

            var post = (JsonObject)((JsonArray)((JsonObject)completed.GetResultData())["data"])[0];
            Assert.Equal("hi", post["message"]);
            var comment = (JsonObject)((JsonArray)((JsonObject)post["comments"])["data"])[0];
            Assert.Equal("nice", comment["message"]);
            Assert.Equal(2, ((JsonArray)((JsonObject)post["likes"])["data"]).Count);
            // Requests are recorded as "METHOD rawUrl body" and trimmed, so a GET with an empty
            // body loses the trailing space.
            Assert.Contains("GET /me/home?access_token=fb-token", graph.Requests);
        }

        [Fact]
        public void MessageIsPostedToTheUserFeed()
        {
            graph.Answers["/me/feed"] = "{\"id\":\"1_3\"}";
            var model = new FacebookCommonModel();
            FacebookApiEventArgs completed = null;
            model.client.PostCompleted += (s, e) => completed = e;

            Run(() => model.SendUserfeed("hello world"), () => completed != null);

            Assert.Null(completed.Error);
            // The POST body is form-encoded, with the space written as %20 and the token after the
            // message.
            Assert.Contains("POST /me/feed message=hello%20world&access_token=fb-token", graph.Requests);
        }

        [Fact]
        public void CommentAndLikeCountsAndOwnLikeAreReadForAPost()
        {
            // The comments and likes summaries give total_count 3 and 5, and the single user row
            // in the fql answer makes IsThereLike true.
            graph.Answers["/1_2/comments"] = "{\"data\":[],\"summary\":{\"order\":\"ranked\",\"total_count\":3}}";
            graph.Answers["/1_2/likes"] = "{\"data\":[],\"summary\":{\"total_count\":5}}";
            graph.Answers["/fql"] = "{\"data\":[{\"user_id\":\"7\"}]}";
            var model = new DashboardContributionModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The wait ends at the third PropertyChanged, counting on one notification per call.
            Run(() =>
            {
                model.GetCommentsSummary("1_2");
                model.GetLikesSummary("1_2");
                model.GetLikesExistence("1_2");
            }, () => changed.Count == 3);

            Assert.Equal(3, model.CommentsTotalCount);
            Assert.Equal(5, model.LikesTotalCount);
            Assert.True(model.IsThereLike);
            Assert.Contains("GET /1_2/comments?summary=true&access_token=fb-token", graph.Requests);
        }

        [Fact]
        public void AGraphErrorOpensTheErrorDialogAndLeavesTheCount()
        {
            // The !400 prefix makes the server answer with status 400 and an OAuthException body.
            graph.Answers["/1_2/likes"] = "!400{\"error\":{\"message\":\"expired\",\"type\":\"OAuthException\"}}";
            var model = new DashboardContributionModel();
            // The sweep and the recorder capture dialog messages; LeaveEventListener in finally
            // detaches them even if the wait times out.
            var sweep = new EventSweep();
            var dialogs = new DialogRecorder(sweep);
            try
            {
                // The wait ends once a dialog arrives whose text is DB_ERROR_GET_LIKE_INFO.
                Run(() => model.GetLikesSummary("1_2"), () => dialogs.Received.Exists(e => ((MDCommonDialog.DialogInfo)e.Parameter).MessageText == DashboardMessageResources.DB_ERROR_GET_LIKE_INFO));
            }
            finally
            {
                sweep.LeaveEventListener();
            }

            // After the error the count keeps its initial 0.
            Assert.Equal(0, model.LikesTotalCount);
        }

        /// <summary>Posts to this thread's dispatcher (Mono's WindowsBase has no DispatcherSynchronizationContext).</summary>
        private class DispatcherContext : SynchronizationContext
        {
            /// <summary>
            /// Takes the dispatcher of the thread that creates this context; Run creates it on the
            /// test thread, which is also the thread that pumps.
            /// </summary>
            private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            /// <summary>
            /// Post only queues the callback at Normal priority, and it runs when TestDispatcher
            /// pumps. Send is not overridden.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) =>
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(s => { d(s); return null; }), state);
        }

        /// <summary>Starts the calls with this thread's dispatcher as their completion context (the program's UI thread), then pumps it until the condition holds (at most 10 seconds).</summary>
        private void Run(Action start, Func<bool> condition)
        {
            // Saved and restored in finally so later tests on this thread do not post to this
            // dispatcher.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            try
            {
                start();
                TestDispatcher.RunUntil(condition);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // Checked again after the context is restored, so a timeout fails here with every
            // recorded request in the message.
            Assert.True(condition(), "Graph requests: " + string.Join(" | ", graph.Requests));
        }

        /// <summary>A Graph address on loopback: answers by path ("!400" before the body sets the status), records "METHOD /path?query body".</summary>
        private sealed class GraphServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly Dictionary<string, string> Answers = new Dictionary<string, string>();
            public readonly List<string> Requests = new List<string>();
            public readonly string Url;

            public GraphServer()
            {
                // Port 0 lets the system pick a free port. The probe is stopped to release that
                // port before HttpListener binds the same number.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The prefix ends in a slash, as HttpListener prefixes require.
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // A background thread does not keep the process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once the listener is closed, and returning ends the
                        // loop and the thread.
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // The answer lookup uses the path without the query, while the record keeps
                    // RawUrl with its query.
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    string path = context.Request.Url.AbsolutePath;
                    // Serve adds entries from its own thread, and this lock serializes the
                    // additions.
                    lock (Requests)
                    {
                        Requests.Add((context.Request.HttpMethod + " " + context.Request.RawUrl + " " + body).Trim());
                    }
                    string answer;
                    // An unknown path gets status 404 and a Graph-style error body.
                    if (!Answers.TryGetValue(path, out answer))
                    {
                        answer = "!404{\"error\":{\"message\":\"unknown path\",\"type\":\"GraphMethodException\"}}";
                    }
                    if (answer.StartsWith("!"))
                    {
                        // For "!400{...}", characters 1 to 3 give status 400 and the body starts
                        // at index 4.
                        context.Response.StatusCode = int.Parse(answer.Substring(1, 3));
                        answer = answer.Substring(4);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Close sends the response to the client.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
