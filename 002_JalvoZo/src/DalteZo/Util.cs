/*
 * Sends an HTTP request and reads the text body as an instruction from the server: RESTART
 * restarts the application, EXIT ends it, and when the caller asks for it, any other body must be
 * exactly OK.
 */
using System;
using EmsCommandCenter;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DalteZo
{
    public class Util
    {
        /// <summary>
        /// HttpWebRequest throws WebException for error statuses, so the status check below catches
        /// only other non-200 codes, such as 204. A RESTART or EXIT body is acted on before
        /// expectOK is checked, so neither counts as an error. The comparisons are exact, so "OK\n"
        /// fails.
        /// </summary>
        public static bool SendHttpRequest(string url, bool expectOK)
        {
            Logger.WriteLog("URL", url);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.KeepAlive = false;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new ApplicationException("Invalid response status code. Encountered: " + response.StatusCode.ToString());
                }

                using (Stream receiveStream = response.GetResponseStream())
                {
                    using (StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8))
                    {
                        string body = readStream.ReadToEnd();
                        if (body == "RESTART")
                        {
                            Application.Restart();
                        }
                        else if (body == "EXIT")
                        {
                            Application.Exit();
                        }
                        else if (expectOK && body != "OK")
                        {
                            throw new Exception(body);
                        }
                        Logger.WriteLog("server", "ok");
                        return true;
                    }
                }
            }
        }
    }
}
