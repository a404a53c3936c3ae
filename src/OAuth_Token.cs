using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// The OAuth calls of the sign-in service behind Login's QR page: the code the page hands back
    /// gives a token, and the token the account. Also the token itself, as the service answers it.
    /// </summary>
    public class OAuth_Token
    {
        /// <summary>
        /// The sign-in service: scheme, host and port, no trailing slash.
        /// </summary>
        public static readonly string OAuthUri = ConfigurationManager.AppSettings["OAuthUri"];

        public string access_token { get; set; }
        public string openid { get; set; }

        /// <summary>
        /// Trades the code of a scanned QR page for an access token and the account's openid.
        /// </summary>
        public OAuth_Token Get_token(string code)
        {
            return JsonConvert.DeserializeObject<OAuth_Token>(Get("sns/oauth2/access_token?code=" + Uri.EscapeDataString(code) + "&grant_type=authorization_code"));
        }

        /// <summary>
        /// The account that access_token was given for.
        /// </summary>
        public OAuthUser Get_UserInfo(string access_token, string openid)
        {
            return JsonConvert.DeserializeObject<OAuthUser>(Get("sns/userinfo?access_token=" + Uri.EscapeDataString(access_token) + "&openid=" + Uri.EscapeDataString(openid)));
        }

        private static string Get(string action)
        {
            using (WebClient client = new WebClient())
            {
                client.BaseAddress = OAuthUri;
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(action);
            }
        }
    }
}
