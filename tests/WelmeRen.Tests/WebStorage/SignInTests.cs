using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    public class SignInTests
    {
        [Fact]
        public void TheVerifierTheUserBringsBackIsSentForTheAccessToken()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            var authorizations = new List<string>();
            Task identity = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    authorizations.Add(context.Request.Headers["Authorization"]);
                    byte[] reply = Encoding.ASCII.GetBytes(i == 0
                        ? "oauth_token=request-1&oauth_token_secret=rs&oauth_callback_confirmed=true"
                        : "oauth_token=access-1&oauth_token_secret=as&x_oauth_user_name=ann");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var consumer = new DesktopStorageConsumer(new ConsumerSettings
                {
                    ConsumerKey = "factory-key",
                    ConsumerSecret = "factory-secret",
                    UseVersion10A = true,
                    RequestTokenStr = baseUrl + "/OAuth/RequestToken",
                    UserAuthStr = baseUrl + "/OAuth/Authorize",
                    AccessTokenStr = baseUrl + "/OAuth/AccessToken",
                }, baseUrl);

                string requestToken;
                Assert.Contains("oauth_token=request-1", consumer.RequestUserAuthorization(out requestToken).Query);
                var access = consumer.ProcessUserAuthorization(requestToken, "v-4711");

                identity.Wait(5000);
                Assert.Equal("access-1", access.AccessToken);
                Assert.Contains("oauth_verifier=\"v-4711\"", authorizations[1]);
                Assert.Contains("oauth_token=\"request-1\"", authorizations[1]);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
