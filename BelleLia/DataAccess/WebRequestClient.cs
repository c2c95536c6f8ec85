/*
 * Calls the cloud server's HTTP endpoints to sign in, read server status, fetch user info, build
 * the avatar image and create shares. IsUserLogIN stores the credentials in UserSessionINFO and in
 * the persisted settings before calling GETUserINFO, and the later requests read them through the
 * inherited Credentials helpers, so sign-in has to come first. Failures are mostly reported
 * through message boxes, trace output or the log, with null or false returned. When the server
 * answers with an error status, the body of that reply is read and deserialized as a normal reply,
 * so a caller may get an object that describes the error.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using BelleLia.Constants;
using BelleLia.Helper;
using BelleLia.Models;

namespace BelleLia.DataAccess
{
    internal class WebRequestClient : Credentials
    {
        /// <summary>
        /// Log-in user validation
        /// </summary>
        public static async Task<bool> IsUserLogIN(string UserName, string UserPassWord)
        {
            try
            {
                // The credentials are stored before they are checked, so a failed attempt still
                // leaves them in the session and in the settings.
                UserSessionINFO.UserName = UserName;
                UserSessionINFO.UserPassWord = UserPassWord;
                UserSettings.SetSetting("UserName", UserName);
                UserSettings.SetSetting("UserPassword", CryptographyHelper.Encrypt(UserPassWord));
                // Not resumed on the caller's thread, so a sign-in form that waits on Result is
                // not blocked by its own continuation.
                var UserINFO = await GETUserINFO(UserName, UserPassWord).ConfigureAwait(false);

                // A null result covers network and format failures; a non-null result means the
                // server answered, and only a meta status of "ok" in any letter case, such as
                // "OK", counts as success.
                if (UserINFO != null)
                {
                    // A reply without a Meta element throws here; the catch below turns that into
                    // false.
                    if (UserINFO.Meta.Status.ToLower() == "ok")
                    {

                        // The user info is kept only after a successful check, so it still holds
                        // any earlier value when the check fails.
                        UserSessionINFO.UserINFO = UserINFO;
                        return true;
                    }
                    System.Windows.Forms.MessageBox.Show("failed to login check user name and password", "RenraRio");
                    return false;
                }

                System.Windows.Forms.MessageBox.Show("failed to login Check your Internet connection and try again", "RenraRio");
                return false;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "IsUserLogIN() func ");
                return false;
            }
          
        }
        /// <summary>
        /// GET server status
        /// </summary>
        public static async Task<ServerStatus> GETServerStatue()
        {
            string XMLresponse = string.Empty;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.CloudUrl + "/status.php");
                request.Credentials = GetNetworkCredential();
                request.Headers.Add("Pragma", "no-cache");
                request.Method = "GET";
                // HttpWebRequest throws a WebException for error status codes, so those replies
                // arrive in the WebException catch below.
                using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                {
                    if (response == null)
                        return null;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        System.Windows.Forms.MessageBox.Show("The remote server returned an error: (401) Unauthorized.", "401");
                        return null;
                    }
                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        XMLresponse = reader.ReadToEnd();
                        if (string.IsNullOrEmpty(XMLresponse))
                        {
                            System.Windows.Forms.MessageBox.Show("No server response");
                            return null;
                        }
                        try
                        {
                            // A successful body is parsed as JSON, while an error body in the
                            // catch below is parsed as XML.
                            return Newtonsoft.Json.JsonConvert.DeserializeObject<ServerStatus>(XMLresponse);
                        }
                        catch (Exception ex)
                        {
                            // A body that is not valid JSON is shown to the user as a connection
                            // problem and logged.
                            System.Windows.Forms.MessageBox.Show("Check your Internet connection , The remote server could not be contacted.");
                            WebExceptionHandel.AddToLogFile(ex, "GETServerStatue() func ");
                            return null;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GETServerStatue() func ");
                // ProtocolError means the server did reply, with an error status, and ex.Response
                // holds that reply and its body.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                   
                    System.Diagnostics.Trace.WriteLine("GET User INFO **********************************");
                    // The status text from HandelProtocolError goes only to trace output; the user
                    // sees no message on this path.
                    System.Diagnostics.Trace.WriteLine(WebExceptionHandel.HandelProtocolError((HttpWebResponse)ex.Response));
                    using (var response = (HttpWebResponse)ex.Response)
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        XMLresponse = sr.ReadToEnd();
                        return XMLConverter.DeserializeFromString<ServerStatus>(XMLresponse);
                    }
                }
                else
                {
                    // Other failures, such as DNS, connect or time-out errors, end in null after
                    // the log entry written above.
                    WebExceptionHandel.Handel(ex);
                    return null;
                }
            }
            catch(Exception EX)
            {
                // Among the other exceptions, only those whose message carries this certificate
                // text are logged; the rest return null silently.
                if(EX.Message.Contains("The certificate authority is invalid or incorrect"))
                {
                    WebExceptionHandel.AddToLogFile(EX, "GETServerStatue() func ");
                }
                return null;
            }
        }
        /// <summary>
        /// GET User Info
        /// </summary>
        public static async Task<Models.UserINFO.Ocs> GETUserINFO(string UserNAme, string UserPassword)
        {
            string XMLresponse = string.Empty;
            try
            {
                // The URL takes the name from UserSessionINFO while the Authorization header uses
                // the parameters; IsUserLogIN sets both to the same values before calling.
                var request = (HttpWebRequest)WebRequest.Create($"{Properties.Settings.Default.CloudUrl}/ocs/v1.php/cloud/users/{UserSessionINFO.UserName}");
                request.Credentials = GetNetworkCredential();
                request.Method = "GET";
                request.Headers.Add("OCS-APIRequest", "true");
                // Setting the Basic header sends the credentials on the first request, instead of
                // waiting for a 401 challenge as request.Credentials alone would.
                request.Headers.Add("Authorization", GetHeaderAuthorization(UserNAme, UserPassword));
                using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                {
                    if (response == null)
                        return null;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        System.Windows.Forms.MessageBox.Show("The remote server returned an error: (401) Unauthorized.", "401");
                        return null;
                    }
                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        XMLresponse = reader.ReadToEnd();
                        if (string.IsNullOrEmpty(XMLresponse))
                        {
                            System.Windows.Forms.MessageBox.Show("No server response");
                            return null;
                        }
                        try
                        {
                            // The XmlSerializer mapping of Ocs must match the reply's root
                            // element, or it throws and the message below is shown.
                            return XMLConverter.DeserializeFromString<Models.UserINFO.Ocs>(XMLresponse);
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show("returned data isn't in specific format");
                            return null;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GETUserINFO() func ");
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    System.Diagnostics.Trace.WriteLine("GET User INFO **********************************");
                    System.Diagnostics.Trace.WriteLine(WebExceptionHandel.HandelProtocolError((HttpWebResponse)ex.Response));
                    using (var response = (HttpWebResponse)ex.Response)
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        XMLresponse = sr.ReadToEnd();
                        // A server reply that reports failure in its meta status gives a non-null
                        // Ocs, which IsUserLogIN then reports as a failed login; a body that is
                        // not valid XML throws out of this catch, past the catch below, and
                        // IsUserLogIN's own catch turns it into false.
                        return XMLConverter.DeserializeFromString<Models.UserINFO.Ocs>(XMLresponse);
                    }
                }

                // For non-protocol failures the message text is only traced, and null is returned.
                var ErrorMessage = WebExceptionHandel.Handel(ex);
                System.Diagnostics.Trace.WriteLine("GET User INFO **********************************");
                System.Diagnostics.Trace.WriteLine(ErrorMessage);
                return null;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GETUserINFO() func ");
                return null;
            }
        }
        /// <summary>
        /// set user image
        /// </summary>
        public static async Task<BitmapImage> GetUserImageAsync(int? size = 64)
        {
            try
            {
                var bitmap = new BitmapImage();
                // For example, size 64 gives ".../avatar/<user>/64?v=1"; a null size turns into an
                // empty segment, because a null Nullable's ToString returns "".
                var url = $"{Properties.Settings.Default.CloudUrl}/avatar/{UserSessionINFO.UserName}/{size.ToString()}?v=1";
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(url, UriKind.Absolute);
                // The method itself does no network I/O: after EndInit, WPF fetches the image from
                // UriSource. No credentials are attached to that fetch by this code, and the
                // unfrozen bitmap must be used on the thread that created it.
                bitmap.EndInit();

                // Task.FromResult only wraps the ready bitmap; the method completes synchronously.
                return await Task.FromResult(bitmap);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GetUserImageAsync() func " );
                return null;
            }
          
        }

        /// <summary>
        /// A single shared settings object, which IsUserLogIN writes the name and encrypted
        /// password through.
        /// </summary>
        public static UserSettings UserSettings = new UserSettings();
        /// <summary>
        /// Send File Share To URL
        /// </summary>
        public static Task<Models.ShareINFO.Ocs> CreateNewShare(string ResourceBaseUriByName, string ShareWith, OcsShareType? ShareType, OcsPermission? SharePermission, bool? publicUpload, string SharePassword)
        {
            // Despite the Task return type, the request runs synchronously on the caller's thread
            // through GetResponse, and the result is wrapped at the end.
            Models.ShareINFO.Ocs OcsObj = new Models.ShareINFO.Ocs();
            string XMLresponse = string.Empty;
            try
            {
                var request = new Flurl.Url(Properties.Settings.Default.CloudUrl + "/ocs/v2.php/apps/files_sharing/api/v1/shares");
                // ShareType must have a value: casting a null one throws
                // InvalidOperationException, which the general catch turns into a message box and
                // null.
                request.SetQueryParam("shareType", ((int)ShareType).ToString());
                request.SetQueryParam("path", ResourceBaseUriByName);
                // ShareWith and SharePassword must not be null, since Trim is called on them;
                // blank values simply leave their query parameters out. For example, type 3, path
                // "a.txt", blank shareWith and password, and permission 1 give
                // shareType=3&path=a.txt&permissions=1.
                if (ShareWith.Trim() != "")
                    request.SetQueryParam("shareWith", ShareWith);
                if (publicUpload != null)
                    request.SetQueryParam("publicUpload", publicUpload.ToString());

                if (SharePassword.Trim() != "")
                    request.SetQueryParam("password", SharePassword.Trim());
                if (SharePermission != null)
                    request.SetQueryParam("permissions", ((int)SharePermission).ToString());

                var myReq = (HttpWebRequest)WebRequest.Create(request.ToString());
                myReq.Credentials = GetNetworkCredential();
                // The explicit Basic header sends the session credentials on the first request
                // instead of waiting for a challenge.
                myReq.Headers.Add("Authorization", GetHeaderAuthorization());
                myReq.Headers.Add("OCS-APIRequest", "true");
                myReq.Method = "Post";
                using (var response = (HttpWebResponse)myReq.GetResponse())
                {
                    if (response == null)
                        return null;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        System.Windows.Forms.MessageBox.Show("The remote server returned an error: (401) Unauthorized.", "401");
                        return null;
                    }
                   
                     using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        XMLresponse = reader.ReadToEnd();
                        if (string.IsNullOrEmpty(XMLresponse))
                        {
                            OcsObj = null;
                            System.Windows.Forms.MessageBox.Show("No server response");
                        }
                        try
                        {
                            // An error-free reply is parsed as the share XML model, and the parsed
                            // reply is what the caller receives.
                            OcsObj = XMLConverter.DeserializeFromString<Models.ShareINFO.Ocs>(XMLresponse);
                        }
                        catch
                        {
                            OcsObj = null;
                            System.Windows.Forms.MessageBox.Show("returned data isn't in specific format");
                        }
                    }
                }

            }
            catch (WebException ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "CreateNewShare() func ");
                OcsObj = null;
                // An error-status reply is parsed and returned as the share result; a body that is
                // not valid XML throws out of this catch to the caller, since the sibling catch
                // below does not see it.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    System.Diagnostics.Trace.WriteLine(WebExceptionHandel.HandelProtocolError((HttpWebResponse)ex.Response));
                    using (var response = (HttpWebResponse)ex.Response)
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        XMLresponse = sr.ReadToEnd();
                        OcsObj = XMLConverter.DeserializeFromString<Models.ShareINFO.Ocs>(XMLresponse);
                        return Task.FromResult(OcsObj);
                    }
                }

                // Only the log entry above records non-protocol failures here, and the method
                // falls through to return null.
                WebExceptionHandel.Handel(ex);
            }
            catch (Exception ex)
            {
                OcsObj = null;
                WebExceptionHandel.AddToLogFile(ex, "CreateNewShare() func ");
                System.Windows.Forms.MessageBox.Show("Check your Internet connection and try again .", "RenraRio");
            }
            // Every path that does not return early ends here, with the parsed reply or null.
            return Task.FromResult(OcsObj);
        }
    }
}
