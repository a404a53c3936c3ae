/*
 * Sends requests to one JSON service whose root address comes from the ApiUri app setting, and
 * returns either decoded objects or raw reply text. Each pass of an async method builds a new
 * HttpClient and adds the static token and token2 as headers when token is set. It sends the
 * request and, on a success status, scans the raw body before decoding it with ReadAsAsync<T>.
 * Because token lives in a static field, a token replaced during one call changes the headers of
 * every later call from any caller. A failed status gives default(T); network errors escape to the
 * caller from every method except UploadFile, which catches them. Post and Get block the calling
 * thread and return the reply as text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.IO;
using System.Configuration;
using System.Threading.Tasks;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Static HTTP helpers. The async methods repeat a request when a successful reply carries
    /// code 2001 and the stored user's renewed token differs from the one refused; the synchronous
    /// Post and Get send no session headers.
    /// </summary>
    public class HttpRequest
    {
        public static readonly string BaseUri = ConfigurationManager.AppSettings["ApiUri"];
        /// <summary>
        /// Sent as the "acctToken" header, and also acts as the switch for session headers: while
        /// it is null or empty, no session header is sent, including token2. The retry logic
        /// replaces it with the stored user's acctToken. It is static and shared by all calls
        /// without locking.
        /// </summary>
        public static String token = null;
        /// <summary>
        /// Sent under the header name "token", and only alongside a non-empty token; nothing here
        /// assigns it, so a retry leaves it unchanged.
        /// </summary>
        public static String token2 = null;
        /// <summary>
        /// HttpGet
        /// 这种参数唯一。无法重复
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static async Task<T> TryGetAsync<T>(String action, Dictionary<string, string> param)
        {
            // The loop ends only through a return. A continue follows a token swap; it disposes
            // the current client, and the next pass builds a new one whose headers carry the new
            // token.
            while (true)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUri);
                    // A timeout after 8 seconds surfaces as an exception from GetAsync, which is
                    // not caught here and reaches the caller.
                    client.Timeout = TimeSpan.FromSeconds(8);
                    //  HTTP HEADER 支持
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                       new MediaTypeWithQualityHeaderValue("application/json"));
                    // User-Agent is added only when a token is present.
                    if (!String.IsNullOrEmpty(token))
                    {
                        client.DefaultRequestHeaders.Add("acctToken", token);
                        client.DefaultRequestHeaders.Add("token", token2);
                        client.DefaultRequestHeaders.Add("User-Agent", "Windows");
                    }
                    StringBuilder strUri = new StringBuilder();
                    strUri.AppendFormat("{0}?", action);
                    // param must not be null, since reading Count on null throws. For
                    // {"id":"5","t":"2"} the builder holds "list?id=5&&t=2&&", and removing the
                    // last two characters leaves "list?id=5&&t=2". Keys and values are inserted as
                    // given, with no URL encoding.
                    if (param.Count > 0)
                    {
                        //1.Parameter
                        //get
                        foreach (KeyValuePair<string, string> kv in param)
                        {
                            strUri.AppendFormat("{0}={1}&&", kv.Key, kv.Value);
                        }
                        strUri.Remove(strUri.Length - 2, 2);
                    }
                    else
                    {
                        // With an empty dictionary, "list?" loses its "?" and becomes "list".
                        strUri.Remove(strUri.Length - 1, 1);
                    }
                    HttpResponseMessage response = await client.GetAsync(strUri.ToString());
                    if (response.IsSuccessStatusCode)
                    {
                        // HttpClient buffers the response content by default, so reading it here
                        // as a string does not stop ReadAsAsync from reading the same body below.
                        string responseBody = await response.Content.ReadAsStringAsync();
                        try
                        {
                            if (!String.IsNullOrEmpty(responseBody))
                            {
                                // IndexOf returns the first match anywhere in the text, so a
                                // "code": inside a nested object that appears earlier in the body
                                // is the one checked.
                                int index = responseBody.IndexOf("\"code\":");
                                if (index != -1)
                                {
                                    // The marker "code": is 7 characters long, so index + 7 is the
                                    // first character after the colon. Only an unquoted value
                                    // written directly after the colon can match; a space or a
                                    // quote there never does. For {"code":2001,...} firstChar is "2" and
                                    // the four characters read next are "2001".
                                    string firstChar = responseBody.Substring(index + 7, 1);
                                    if ("2".Equals(firstChar))
                                    {
                                        // Substring throws if fewer than four characters follow
                                        // the colon; the catch below handles that.
                                        String code = responseBody.Substring(index + 7, 4);
                                        if ("2001".Equals(code))
                                        {
                                            //重设token
                                            UserBean ub = GlobalAll.GetUserInfoPC();
                                            // With no stored user, or one whose token is the one
                                            // just refused, the loop does not repeat, and the 2001
                                            // reply is decoded and returned like any other.
                                            if (ub != null && ub.acctToken != token)
                                            {
                                                // Only token is replaced; token2 keeps its value on
                                                // the next pass.
                                                token = ub.acctToken;
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex != null)
                            {
                                // An exception from the scan, such as Substring running past the
                                // end, is reported, and the body is still decoded and returned
                                // below.
                                GlobalAll.HandleException(ex);
                            }
                        }
                        // Decodes with the default media formatters. Any code other than a retried
                        // 2001 comes back inside the decoded object, so callers must read it
                        // themselves.
                        return await response.Content.ReadAsAsync<T>();
                    }
                    else
                    {
                        // A non-success status gives default(T), which is null for reference
                        // types, without reading the body.
                        return default(T);
                    }
                }
            }
        }

        /// <summary>
        /// HttpDelete
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static async Task<T> TryDeleteAsync<T>(String action, Dictionary<string, string> param)
        {
            // Follows the same loop as the parameterised TryGetAsync but sends DELETE, with a
            // 13-second timeout and no User-Agent header.
            while (true)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUri);
                    client.Timeout = TimeSpan.FromSeconds(13);
                    //  HTTP HEADER 支持
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                       new MediaTypeWithQualityHeaderValue("application/json"));
                    if (!String.IsNullOrEmpty(token))
                    {
                        client.DefaultRequestHeaders.Add("acctToken", token);
                        client.DefaultRequestHeaders.Add("token", token2);
                    }
                    StringBuilder strUri = new StringBuilder();
                    strUri.AppendFormat("{0}?", action);
                    // param must not be null; pairs are joined with "&&" and trimmed exactly as in
                    // the parameterised TryGetAsync.
                    if (param.Count > 0)
                    {
                        //1.Parameter
                        foreach (KeyValuePair<string, string> kv in param)
                        {
                            strUri.AppendFormat("{0}={1}&&", kv.Key, kv.Value);
                        }
                        strUri.Remove(strUri.Length - 2, 2);
                    }
                    else
                    {
                        strUri.Remove(strUri.Length - 1, 1);
                    }
                    HttpResponseMessage response = await client.DeleteAsync(strUri.ToString());
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        try
                        {
                            if (!String.IsNullOrEmpty(responseBody))
                            {
                                // This is the same first-match check for an unquoted code starting
                                // with "2001", read from the characters after the colon.
                                int index = responseBody.IndexOf("\"code\":");
                                if (index != -1)
                                {
                                    string firstChar = responseBody.Substring(index + 7, 1);
                                    if ("2".Equals(firstChar))
                                    {
                                        String code = responseBody.Substring(index + 7, 4);
                                        if ("2001".Equals(code))
                                        {
                                            //重设token
                                            UserBean ub = GlobalAll.GetUserInfoPC();
                                            if (ub != null && ub.acctToken != token)
                                            {
                                                token = ub.acctToken;
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex != null)
                            {
                                GlobalAll.HandleException(ex);
                            }
                        }

                        // A 2001 reply that is not retried is decoded and returned like any other.
                        return await response.Content.ReadAsAsync<T>();
                    }
                    else
                    {
                        return default(T);
                    }
                }
            }


        }

        /// <summary>
        /// HttpUpload
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="filePath"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public static async Task<T> UploadFile<T>(String action, String filePath, String postData)
        {
            // Unlike the other async methods, the whole attempt runs inside a try. A missing file,
            // a network error or a decode failure is reported through HandleException and becomes
            // default(T) instead of an exception. No timeout is set, so HttpClient's default
            // applies.
            while (true)
            {
                String responseBody = String.Empty;
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        using (var form = new MultipartFormDataContent())
                        {
                            httpClient.BaseAddress = new Uri(BaseUri);
                            // The whole file is read into memory, and read again on each pass of
                            // the loop.
                            var fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                            fileContent.Headers.Add("Content-Type", "application/octet-stream");
                            // The part's file name is the text after the last backslash:
                            // "C:\docs\a.pdf" gives "a.pdf". With no backslash, LastIndexOf
                            // returns -1, so the start is 0 and the whole string is used.
                            form.Add(fileContent, "file", filePath.Substring(filePath.LastIndexOf(@"\") + 1));
                            // postData is sent unchanged as a JSON-typed part named "fileType"; it
                            // is not parsed or checked here.
                            var body = new StringContent(postData, Encoding.UTF8, "application/json");
                            form.Add(body, "fileType");
                            // No Accept header is set in this method, unlike the other async
                            // methods.
                            if (!String.IsNullOrEmpty(token))
                            {
                                httpClient.DefaultRequestHeaders.Add("acctToken", token);
                                httpClient.DefaultRequestHeaders.Add("token", token2);
                            }
                            HttpResponseMessage response = await httpClient.PostAsync(action, form);
                            if (response.IsSuccessStatusCode)
                            {
                                responseBody = await response.Content.ReadAsStringAsync();
                                try
                                {
                                    if (!String.IsNullOrEmpty(responseBody))
                                    {
                                        int index = responseBody.IndexOf("\"code\":");
                                        if (index != -1)
                                        {
                                            string firstChar = responseBody.Substring(index + 7, 1);
                                            if ("2".Equals(firstChar))
                                            {
                                                String code = responseBody.Substring(index + 7, 4);
                                                if ("2001".Equals(code))
                                                {
                                                    //重设token
                                                    UserBean ub = GlobalAll.GetUserInfoPC();
                                                    if (ub != null && ub.acctToken != token)
                                                    {
                                                        token = ub.acctToken;
                                                        // The continue leaves both using blocks, so the form
                                                        // and the client are disposed before the next pass
                                                        // builds them again.
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex != null)
                                    {
                                        GlobalAll.HandleException(ex);
                                    }
                                }

                                // A decode failure here is caught by the outer catch and turns
                                // into default(T).
                                return await response.Content.ReadAsAsync<T>();
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (ex != null)
                    {
                        GlobalAll.HandleException(ex);
                    }

                }
                // Reached when the status is not a success or after any caught exception.
                return default(T);
            }
        }

        private static bool Callback(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when validation reported no policy errors, so any name,
            // chain or missing-certificate problem leads to rejection. The signature fits
            // RemoteCertificateValidationCallback.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// HttpGet 
        /// 参数顺序很重要，且参数不能重复
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        public static async Task<T> TryGetAsync<T>(String action)
        {
            // The action is sent as given, so the caller builds any query string. The timeout is
            // 12 seconds and no User-Agent header is sent.
            while (true)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUri);
                    client.Timeout = TimeSpan.FromSeconds(12);
                    //  HTTP HEADER 支持
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                       new MediaTypeWithQualityHeaderValue("application/json"));
                    if (!String.IsNullOrEmpty(token))
                    {
                        client.DefaultRequestHeaders.Add("acctToken", token);
                        client.DefaultRequestHeaders.Add("token", token2);
                    }
                    HttpResponseMessage response = await client.GetAsync(action);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        try
                        {
                            if (!String.IsNullOrEmpty(responseBody))
                            {
                                int index = responseBody.IndexOf("\"code\":");
                                if (index != -1)
                                {
                                    // This runs the same 2001 check and token swap as the other
                                    // async methods.
                                    string firstChar = responseBody.Substring(index + 7, 1);
                                    if ("2".Equals(firstChar))
                                    {
                                        String code = responseBody.Substring(index + 7, 4);
                                        if ("2001".Equals(code))
                                        {
                                            //重设token
                                            UserBean ub = GlobalAll.GetUserInfoPC();
                                            if (ub != null && ub.acctToken != token)
                                            {
                                                token = ub.acctToken;
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex != null)
                            {
                                GlobalAll.HandleException(ex);
                            }
                        }

                        // A body without a matching code is decoded as it stands.
                        return await response.Content.ReadAsAsync<T>();
                    }
                    else
                    {
                        // A failed status gives default(T) without reading the body.
                        return default(T);
                    }
                }
            }

        }

        /// <summary>
        /// HttpPost 
        /// 这种参数没有限制 在没有清理之前 data之外的param都能上传
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static async Task<T> TryPostAsync<T>(String action, object param)
        {
            while (true)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUri);
                    // param is serialized into the JSON body by JsonMediaTypeFormatter, which uses
                    // Json.NET; the timeout is 10 seconds.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    //  HTTP HEADER 支持
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                       new MediaTypeWithQualityHeaderValue("application/json"));

                    if (!String.IsNullOrEmpty(token))
                    {
                        client.DefaultRequestHeaders.Add("acctToken", token);
                        client.DefaultRequestHeaders.Add("token", token2);
                        // As in the parameterised TryGetAsync, User-Agent is sent only together
                        // with the token headers.
                        client.DefaultRequestHeaders.Add("User-Agent", "Windows");
                    }
              
                    //body
                    HttpResponseMessage response = await client.PostAsync<object>(action, param, new JsonMediaTypeFormatter());
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        try
                        {
                            if (!String.IsNullOrEmpty(responseBody))
                            {
                                int index = responseBody.IndexOf("\"code\":");
                                if (index != -1)
                                {
                                    string firstChar = responseBody.Substring(index + 7, 1);
                                    if ("2".Equals(firstChar))
                                    {
                                        String code = responseBody.Substring(index + 7, 4);
                                        if ("2001".Equals(code))
                                        {
                                            //重设token
                                            UserBean ub = GlobalAll.GetUserInfoPC();
                                            if (ub != null && ub.acctToken != token)
                                            {
                                                token = ub.acctToken;
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex != null)
                            {
                                GlobalAll.HandleException(ex);
                            }
                        }

                        // The reply is decoded after the 2001 check, whether or not a token swap
                        // was possible.
                        return await response.Content.ReadAsAsync<T>();
                    }
                    else
                    {
                        return default(T);
                    }
                }
            }
        }

        /// <summary>
        /// 测试
        /// </summary>
        /// <param name="action"></param>
        /// <param name="jsonparam"></param>
        /// <returns></returns>
        public static string Post(string action, string jsonparam)
        {
            HttpWebRequest request = HttpWebRequest.Create(BaseUri + "/" + action) as HttpWebRequest;
            request.Method = "post";
            request.ContentType = "application/json";  //json格式设置
            //参数
            string content = jsonparam;
            //参数数组转二进制
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(content.ToString()); // json数据要求用UTF-8格式
            //设置参数流长度
            request.ContentLength = requestBytes.Length;
            //获取请求流，并将参数流写入请求流
            using (Stream requestStream = request.GetRequestStream())
            {
                // The number written equals the ContentLength set above, which counts UTF-8 bytes
                // rather than characters; a Chinese character counts as three bytes.
                requestStream.Write(requestBytes, 0, requestBytes.Length);
                requestStream.Close();
            }

            //返回的页面数据流
            string result = string.Empty;
            //获取结果页面返回的反馈
            request.ProtocolVersion = HttpVersion.Version10;
            // GetResponse throws WebException for an error status or a failed connection. Nothing
            // here catches it, so the caller gets an exception, never an empty result.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            //获取输出流
            Stream streamResponse = response.GetResponseStream();
            //将返回流转换成字符串
            using (StreamReader streamRead = new StreamReader(streamResponse, System.Text.Encoding.UTF8))
            {
                // The reply is decoded as UTF-8 whatever charset the server declares.
                result = streamRead.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// HttpGet
        /// </summary>
        /// <param name="action"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string Get(string action, Dictionary<string, string> param = null)
        {
            // param is optional. When it is null or empty the trailing "?" stays, so the URL ends
            // in "list?", unlike the async methods, which remove it.
            StringBuilder strUri = new StringBuilder();
            strUri.AppendFormat("{0}?", action);
            if (param != null && param.Count > 0)
            {
                //1.Parameter
                foreach (KeyValuePair<string, string> kv in param)
                {
                    // The pairs are joined with "&&", the last "&&" is removed as in the async
                    // methods, and nothing is URL-encoded.
                    strUri.AppendFormat("{0}={1}&&", kv.Key, kv.Value);
                }
                strUri.Remove(strUri.Length - 2, 2);
            }

            //发送web请求
            string url = BaseUri + "/" + strUri;
            HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.ContentType = "text/html;charset=UTF-8";  //html格式设置编码为UTF-8

            //获取结果页面返回的反馈
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            //获取输出流
            Stream streamResponse = response.GetResponseStream();

            //返回的页面数据流
            string result = string.Empty;
            //将返回流转换成字符串
            using (StreamReader streamRead = new StreamReader(streamResponse, System.Text.Encoding.UTF8))
            {
                // The reply is decoded as UTF-8, and an error status throws from GetResponse above
                // before this line.
                result = streamRead.ReadToEnd();
            }
            // The raw text is returned undecoded, so the caller parses it.
            return result;
        }
    }
}
