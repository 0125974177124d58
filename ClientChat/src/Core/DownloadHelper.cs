/*
 * Fetches remote files over HTTP, either as text lines or streamed to a local file, optionally
 * through an authenticating proxy. Failures are logged and not rethrown. GetTextContent returns
 * null instead, and Download removes any partial file, so callers check the result or whether the
 * file exists.
 */
using System;
using System.IO;
using System.Net;

namespace ClientChat.Core
{
    public class DownloadHelper
    {
        public string[] GetTextContent(string pRemoteFilePath, string proxyAddress = "", string proxyUsId = "", string proxyPwd = "")
        {
            string[] result = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pRemoteFilePath);
               
                // A proxy is used only when the address, user and password are all non-empty;
                // otherwise the request keeps its default proxy settings.
                if (!string.IsNullOrEmpty(proxyAddress) && !string.IsNullOrEmpty(proxyPwd) && !string.IsNullOrEmpty(proxyUsId))
                {
                    WebProxy proxy=new WebProxy();
                    proxy.Address=new Uri(proxyAddress);
                    proxy.Credentials=new NetworkCredential(proxyUsId, proxyPwd);
                    request.Proxy =proxy;
                }
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream sr = response.GetResponseStream())
                    {
                        // Splits on CRLF, CR or LF. CRLF is listed first so a Windows line ending
                        // counts as one break, not two with an empty line between them. A final
                        // line ending still yields a trailing empty entry.
                        result = new StreamReader(sr).ReadToEnd().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                        response.Close();
                        request.Abort();
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                CommonFunctions.WriteLog(ex,nameof(this.GetTextContent));
            }
            // Reached only after an exception; result is then null.
            return result;
        }
        public void Download(string pRemoteFilePath, string pLocalFile, string proxyAddress = "", string proxyUsId = "", string proxyPwd = "")
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pRemoteFilePath);
                
                if (!string.IsNullOrEmpty(proxyAddress) && !string.IsNullOrEmpty(proxyPwd) && !string.IsNullOrEmpty(proxyUsId))
                {
                    WebProxy proxy=new WebProxy();
                    proxy.Address=new Uri(proxyAddress);
                    proxy.Credentials=new NetworkCredential(proxyUsId, proxyPwd);
                    request.Proxy =proxy;
                }
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        int bytesRead = 0;

                        // FileMode.Create replaces any existing file at the target path.
                        using (FileStream fs = new FileStream(pLocalFile, FileMode.Create))
                        {
                            // Copies in 4096-byte chunks and writes only the bytes each Read
                            // returned, until Read returns 0 at end of stream.
                            byte[] buffer = new byte[4096];
                            int count = buffer.Length;
                            while ((bytesRead = stream.Read(buffer, 0, count)) > 0)
                            {
                                fs.Write(buffer, 0, bytesRead);
                            }
                        }
                        response.Close();
                        request.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                CommonFunctions.WriteLog(ex,nameof(this.Download));
                // A download that failed part way leaves no file, so the caller does not take it.
                if (File.Exists(pLocalFile))
                    File.Delete(pLocalFile);
            }
        }
    }
}
