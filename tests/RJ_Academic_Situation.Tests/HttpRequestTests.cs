/*
 * Tests HttpRequest's GET, POST, DELETE and upload calls, and its renewal of an expired session,
 * against an HttpListener on a free loopback port. The constructor points HttpRequest's static
 * BaseUri at the listener and clears the static tokens and GlobalAll.user, because statics outlive
 * each per-test instance. Serve records each request's method, raw URL, acctToken and token
 * headers and body into seen, then replies with what Answer gives for that URL and acctToken.
 * Answer plays the platform, so the asserts can check both what the client sent and how it handled
 * the reply.
 */
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RJ_Academic_Situation.Tests
{
    /// <summary>
    /// HttpRequest against a listener on 127.0.0.1 that records what it was sent and answers
    /// with the body the test gives for each path.
    /// </summary>
    public class HttpRequestTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Serve fills this list on a pool thread, so additions are locked; tests index it in the
        /// order the client sent its requests.
        /// </summary>
        private readonly List<(string method, string url, string acctToken, string token, string body)> seen = new List<(string, string, string, string, string)>();
        private readonly Func<string, string, string> answer;

        public HttpRequestTests()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string uri = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            // BaseUri has no trailing slash, yet the tests expect paths given without a leading
            // slash to reach the listener as "/schoolApp/...", so HttpRequest supplies the slash.
            typeof(HttpRequest).GetField("BaseUri").SetValue(null, uri);
            listener.Prefixes.Add(uri + "/");
            listener.Start();
            HttpRequest.token = null;
            HttpRequest.token2 = null;
            GlobalAll.user = null;
            answer = Answer;
            // Serve is left running unawaited for the life of the instance and ends when Dispose
            // closes the listener.
            Task.Run(Serve);
        }

        /// <summary>
        /// The platform's answers: a session that the token "old" had is over, the WeChat
        /// account "wx1" renews it with the token "new", and "wx2" still holds "old".
        /// </summary>
        private string Answer(string path, string acctToken)
        {
            // The order of checks matters: a missing path gives a 404, and checkExistsWeChatUser
            // is answered before the token check, so renewal works while "old" is still current.
            // wx1 gets "new", wx2 gets the expired "old" again, and any other openId gets code -1
            // with no data.
            if (path.Contains("missing"))
            {
                return null;
            }
            if (path.Contains("checkExistsWeChatUser"))
            {
                if (path.EndsWith("pcOpenId=wx2"))
                {
                    return "{\"code\":1,\"data\":{\"acctToken\":\"old\"}}";
                }
                return path.EndsWith("pcOpenId=wx1") ? "{\"code\":1,\"data\":{\"acctToken\":\"new\"}}" : "{\"code\":-1,\"data\":null}";
            }
            // Every other request sent with "old" gets code 2001. All else echoes the raw URL as
            // data with code 1, so tests can read back the URL the client built.
            if (acctToken == "old")
            {
                return "{\"code\":2001,\"data\":null,\"msg\":\"expired\"}";
            }
            return "{\"code\":1,\"data\":\"" + path + "\",\"msg\":\"ok\"}";
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener, GetContextAsync throws, and the loop
                    // returns.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The body is read to the end before the reply is sent; a GET records an empty
                // string.
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string acctToken = context.Request.Headers["acctToken"];
                lock (seen)
                {
                    // The method is upper-cased so the asserts can compare with "POST" and
                    // "DELETE" however the client spelled it.
                    seen.Add((context.Request.HttpMethod.ToUpperInvariant(), context.Request.RawUrl, acctToken, context.Request.Headers["token"], body));
                }
                string reply = answer(context.Request.RawUrl, acctToken);
                // A null from Answer gives a 404 with an empty body.
                context.Response.StatusCode = reply == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            HttpRequest.token = null;
            GlobalAll.user = null;
        }

        [Fact]
        public async Task GetJoinsTheParametersAndSendsNoSessionHeadersBeforeLogin()
        {
            var reply = await HttpRequest.TryGetAsync<ResponseModel<string>>("schoolApp/v1/api-user/login", new Dictionary<string, string> { { "username", "138" }, { "type", "PC" } });
            Assert.Equal(1, reply.Code);
            // The expected URL joins the pairs with a double ampersand, in insertion order; with
            // token null, no acctToken header is sent.
            Assert.Equal("/schoolApp/v1/api-user/login?username=138&&type=PC", reply.Data);
            Assert.Null(seen[0].acctToken);

            await HttpRequest.TryGetAsync<ResponseModel<string>>("schoolApp/v1/api-public/checkUpdate", new Dictionary<string, string>());
            // An empty dictionary adds no question mark to the URL.
            Assert.Equal("/schoolApp/v1/api-public/checkUpdate", seen[1].url);
        }

        [Fact]
        public async Task PostAndDeleteSendTheSessionHeadersOnceATokenIsSet()
        {
            // token goes out as the acctToken header and token2 as the token header.
            HttpRequest.token = "t1";
            HttpRequest.token2 = "class";
            await HttpRequest.TryPostAsync<ResponseModel<object>>("schoolApp/v1/hdkt_pc/delPersonalScore", new[] { "7", "8" });
            await HttpRequest.TryDeleteAsync<ResponseModel<object>>("schoolApp/files", new Dictionary<string, string> { { "filePath", "a/b.mp4" } });

            // The string array is posted as a JSON array body, while DELETE puts its dictionary in
            // the query, with the slash in the file path left unescaped, and sends an empty body.
            Assert.Equal(("POST", "/schoolApp/v1/hdkt_pc/delPersonalScore", "t1", "class", "[\"7\",\"8\"]"), seen[0]);
            Assert.Equal(("DELETE", "/schoolApp/files?filePath=a/b.mp4", "t1", "class", ""), seen[1]);
        }

        [Fact]
        public async Task UploadSendsTheFileAndItsTypeAsParts()
        {
            HttpRequest.token = "t1";
            // The name sent is the text after the last backslash of the path.
            string path = Path.Combine(Path.GetTempPath(), "lessons\\plan.txt");
            File.WriteAllText(path, "lesson");
            try
            {
                // The file type is sent as given, quotes included, in its own form part beside the
                // file part.
                var reply = await HttpRequest.UploadFile<ResponseModel<string>>("schoolApp/v1/api-public/upload", path, "\".txt\"");
                Assert.Equal("/schoolApp/v1/api-public/upload", reply.Data);
                Assert.Equal("t1", seen[0].acctToken);
                Assert.Contains("name=file; filename=plan.txt", seen[0].body);
                Assert.Contains("lesson", seen[0].body);
                Assert.Contains("name=fileType", seen[0].body);
                Assert.Contains("\".txt\"", seen[0].body);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task AnExpiredSessionIsRenewedThroughTheBoundAccountAndTheCallSentAgain()
        {
            HttpRequest.token = "old";
            GlobalAll.user = new UserBean { openId = "wx1", acctToken = "old" };
            // Traced: the GET with "old" gets 2001; HttpRequest posts checkExistsWeChatUser with
            // pcOpenId=wx1 and no acctToken header, and gets "new". It stores "new" in both
            // HttpRequest.token and the user, then sends the GET again and gets code 1, which
            // makes three requests.
            var reply = await HttpRequest.TryGetAsync<ResponseModel<string>>("schoolApp/v1/hdkt_pc/getGift", new Dictionary<string, string> { { "createBy", "1" } });

            Assert.Equal(1, reply.Code);
            Assert.Equal("new", HttpRequest.token);
            Assert.Equal("new", GlobalAll.user.acctToken);
            Assert.Equal(3, seen.Count);
            Assert.Equal(("POST", "/schoolApp/v1/api-pc/checkExistsWeChatUser?pcOpenId=wx1", null), (seen[1].method, seen[1].url, seen[1].acctToken));
            Assert.Equal("new", seen[2].acctToken);
        }

        [Fact]
        public async Task AnExpiredSessionWithoutABoundAccountGivesTheExpiredAnswer()
        {
            HttpRequest.token = "old";
            GlobalAll.user = new UserBean { openId = "unknown" };
            // openId "unknown" gets code -1 from the check, so nothing is renewed and the caller
            // gets the original 2001 answer.
            var reply = await HttpRequest.TryPostAsync<ResponseModel<object>>("schoolApp/v1/hdkt_pc/addGift", new List<Gift>());
            Assert.Equal(2001, reply.Code);
            // GetUserInfoPC gives null both after this failed renewal and, below, for a user with
            // no fields set.
            Assert.Null(GlobalAll.GetUserInfoPC());

            GlobalAll.user = new UserBean();
            Assert.Null(GlobalAll.GetUserInfoPC());
        }

        [Fact]
        public async Task AnExpiredSessionRenewedWithTheSameTokenGivesTheExpiredAnswer()
        {
            HttpRequest.token = "old";
            GlobalAll.user = new UserBean { openId = "wx2", acctToken = "old" };
            // Both calls start before either is awaited, so their renewals overlap; wx2's check
            // hands back the same expired token.
            var get = HttpRequest.TryGetAsync<ResponseModel<string>>("schoolApp/v1/hdkt_pc/getGift", new Dictionary<string, string> { { "createBy", "1" } });
            var post = HttpRequest.TryPostAsync<ResponseModel<object>>("schoolApp/v1/hdkt_pc/addGift", new List<Gift>());
            // Racing each call against a 10-second delay turns a hang into a failed assert instead
            // of a stalled run.
            Assert.Same(get, await Task.WhenAny(get, Task.Delay(10000)));
            Assert.Same(post, await Task.WhenAny(post, Task.Delay(10000)));

            Assert.Equal(2001, get.Result.Code);
            Assert.Equal(2001, post.Result.Code);
            // Four requests in all caps how many sends and checks the two overlapping calls may
            // make together.
            Assert.Equal(4, seen.Count);
        }

        [Fact]
        public async Task ANonSuccessReplyGivesTheDefaultResult()
        {
            // A 404 gives default(T), which is null for this class type, on both GET and POST.
            Assert.Null(await HttpRequest.TryGetAsync<ResponseModel<string>>("schoolApp/missing"));
            Assert.Null(await HttpRequest.TryPostAsync<ResponseModel<string>>("schoolApp/missing", new object()));
        }
    }
}
