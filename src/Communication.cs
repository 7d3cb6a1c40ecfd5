/*
 * Sends one synchronous JSON POST per Run and passes the reply text to one of five events picked
 * by a numeric type code. SetParameters sets the payload, which it stores Base64-encoded, along
 * with the type code, the timeout choice and the proxy, so it should be called before Run. Without
 * that call the constructor defaults apply: an empty id, type 0 and no proxy. Any failure while
 * sending or reading becomes the literal text "Connection Error", so subscribers receive it as an
 * ordinary response string.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace GalbeLor
{
    internal class Communication
    {
        private ProxySettingsStruct ProxySettingsObj;
        /// <summary>
        /// Holds the Base64 of the UTF-8 bytes of the last data passed in, or that data unchanged
        /// when it was null or empty.
        /// </summary>
        private string EncodedData { get; set; }
        /// <summary>
        /// Run maps 0 to credit, 1 to export, 2 to update, 3 to sign-in and 4 to analytic; any
        /// other value still sends the request but raises no event.
        /// </summary>
        private int Type { get; set; }
        private bool Timeout { get; set; }
        public delegate void ResponseEvent(string value);
        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does nothing.
        /// </summary>
        public event Communication.ResponseEvent SigCreditResponse = delegate (string e) { };
        public event Communication.ResponseEvent SigExportResponse = delegate (string e) { };
        public event Communication.ResponseEvent SigSignInResponse = delegate (string e) { };
        public event Communication.ResponseEvent SigUpdateResponse = delegate (string e) { };
        public event Communication.ResponseEvent SigAnalyticResponse = delegate (string e) { };

        public Communication()
        {
            EncodedData = string.Empty;
            Timeout = false;
            ProxySettingsObj = new ProxySettingsStruct(false, "", 80, "", "");

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_type"></param>
        /// <param name="_timeout"></param>
        /// <param name="_proxy"></param>
        public void SetParameters(string _data, int _type, bool _timeout, ProxySettingsStruct _proxy)
        {
            if (string.IsNullOrEmpty(_data))
            {
                // Null or empty input is kept as is, and string concatenation in Run turns null
                // into an empty id.
                EncodedData = _data;
            }
            else
            {
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(_data);
                // For example, "ab" becomes the bytes 61 62, which encode to "YWI=".
                EncodedData = Convert.ToBase64String(plainTextBytes);
            }
            Type = _type;
            Timeout = _timeout;
            ProxySettingsObj = new ProxySettingsStruct(_proxy);
        }

        public void Run()
        {
            // Base64 output contains only letters, digits, '+', '/' and '=', so it needs no JSON
            // escaping inside the quotes.
            var data = "{\"id\":\"" + EncodedData + "\",\"application\":\"2.0\"}";
            var result = CreditsDetails(data);
            if (Type == 0)
            {
                SigCreditResponse?.Invoke(result);
            }
            else if (Type == 1)
            {
                SigExportResponse?.Invoke(result);
            }
            else if (Type == 2)
            {
                SigUpdateResponse?.Invoke(result);
            }
            else if (Type == 3)
            {
                SigSignInResponse?.Invoke(result);
            }
            else if (Type == 4)
            {
                SigAnalyticResponse?.Invoke(result);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string CreditsDetails(string data)
        {
            string responseFromServer = string.Empty;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://appserver.example");
            request.ContentType = "application/json";
            request.Method = "POST";
            if (ProxySettingsObj.Enable)
            {
                // The proxy address is built from the Address text, a colon and the port number.
                WebProxy proxy = new WebProxy(ProxySettingsObj.Address + ":" + ProxySettingsObj.Port.ToString());
                proxy.BypassProxyOnLocal = true;
                // Credentials are attached when either the username or the password is non-empty.
                if (!string.IsNullOrEmpty(ProxySettingsObj.Username) || !string.IsNullOrEmpty(ProxySettingsObj.Password))
                {
                    proxy.Credentials = new NetworkCredential(ProxySettingsObj.Username, ProxySettingsObj.Password);
                }
                request.Proxy = proxy;
            }
            // An enabled proxy always gets 5000 ms, whatever the Timeout flag says; otherwise the
            // flag chooses between 5000 and 2000 ms.
            if (Timeout || ProxySettingsObj.Enable)
            {
                request.Timeout = 5000;
            }
            else
            {
                request.Timeout = 2000;
            }

            try
            {
                // The writer is disposed before GetResponse, so the body is flushed and the
                // request stream closed before the reply is read.
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(data);
                }
                var httpResponse = (HttpWebResponse)request.GetResponse();

                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    responseFromServer = streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Timeouts, HTTP error statuses and proxy failures all collapse into this one
                // string.
                responseFromServer = "Connection Error";
            }

            return responseFromServer;
        }

    }
}
