/*
 * Runs Common's download helpers and OAuth_Token's two sign-in calls against an HttpListener on a
 * free loopback port, so the tests need no outside network. The constructor picks the port, builds
 * a small PNG in memory and starts listening. Answer serves each request by its exact raw URL and
 * re-arms itself for the next one. Any other URL gets a 404 with an empty body. xUnit makes a new
 * instance for each test, so each test gets its own listener and its own temporary folder, which
 * Dispose removes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RJ_Academic_Situation.Tests
{
    /// <summary>
    /// Common's downloads and OAuth_Token's sign-in calls against a listener on 127.0.0.1 that
    /// serves a picture and the sign-in service's two answers.
    /// </summary>
    public class DownloadTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string uri;
        private readonly byte[] png;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DownloadTests()
        {
            // Binding to port 0 lets the system choose a free port; it is read and released so the
            // HttpListener can take it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            uri = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            // A 3×2 bitmap saved as PNG gives the exact bytes that the download tests compare
            // against and that the SaveImage test decodes back to a size of 3×2.
            using (var bitmap = new Bitmap(3, 2))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(uri + "/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        /// <summary>
        /// Answers one request and waits for the next.
        /// </summary>
        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                // The listener is re-armed before this request is answered, so the next request is
                // accepted meanwhile; once Dispose has closed the listener, EndGetContext throws
                // and the chain stops here.
                listener.BeginGetContext(Answer, null);
            }
            catch (Exception)
            {
                return;
            }
            string url = context.Request.RawUrl;
            // RawUrl keeps the query exactly as sent, so the token answer is given only when the
            // code "c 1" arrives escaped as c%201, with code before grant_type.
            byte[] bytes = url == "/pic.png" ? png
                : url == "/sns/oauth2/access_token?code=c%201&grant_type=authorization_code" ? Encoding.UTF8.GetBytes("{\"access_token\":\"t1\",\"openid\":\"o1\"}")
                : url == "/sns/userinfo?access_token=t1&openid=o1" ? Encoding.UTF8.GetBytes("{\"openid\":\"o1\",\"nickname\":\"王老师\"}")
                : new byte[0];
            // An empty body becomes a 404, which the missing.png assert relies on to see a
            // WebException.
            context.Response.StatusCode = bytes.Length == 0 ? 404 : 200;
            context.Response.Close(bytes, false);
        }

        public void Dispose()
        {
            listener.Close();
            // The folder exists only if a test created it; the recursive delete also removes the
            // avatar subfolder.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GetImageFromResponseGivesTheBytesServed()
        {
            Assert.Equal(png, Common.GetImageFromResponse(uri + "/pic.png"));
            // A 404 from the listener comes out of GetImageFromResponse as a WebException.
            Assert.Throws<WebException>(() => Common.GetImageFromResponse(uri + "/missing.png"));
        }

        [Fact]
        public void DownLoadFileMethodWritesTheFile()
        {
            // This test creates the folder itself, while the SaveImage test below leaves its
            // avatar folder for SaveImage to create.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "AutoUpdateTool.exe");
            // The served PNG bytes must land unchanged, whatever the file name says.
            Common.DownLoadFileMethod(uri + "/pic.png", path);
            Assert.Equal(png, File.ReadAllBytes(path));
        }

        [Fact]
        public void SaveImageWritesThePictureInTheFormatAskedIntoANewFolder()
        {
            string path = Path.Combine(folder, "avatar", "a.bmp");
            Common.SaveImage(uri + "/pic.png", path, ImageFormat.Bmp);
            byte[] saved = File.ReadAllBytes(path);
            // A BMP file starts with the ASCII signature "BM", so this shows the PNG was
            // re-encoded rather than copied.
            Assert.Equal("BM", Encoding.ASCII.GetString(saved, 0, 2));
            using (var image = Image.FromFile(path))
            {
                Assert.Equal(new Size(3, 2), image.Size);
            }
        }

        [Fact]
        public void TheCodeOfTheQrPageGivesTheTokenAndTheTokenTheAccount()
        {
            // OAuthUri is a public static field, set through reflection with a null target so that
            // both sign-in calls go to the listener.
            typeof(OAuth_Token).GetField("OAuthUri").SetValue(null, uri);
            var oAuth_Token = new OAuth_Token();
            var token = oAuth_Token.Get_token("c 1");
            Assert.Equal("t1", token.access_token);
            Assert.Equal("o1", token.openid);
            // The user-info answer matches only when the access_token and openid from the first
            // answer are sent back, in that order.
            Assert.Equal("o1", oAuth_Token.Get_UserInfo(token.access_token, token.openid).openid);
        }
    }
}
