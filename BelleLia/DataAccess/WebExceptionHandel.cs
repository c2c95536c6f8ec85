/*
 * Turns web failures into user-facing message strings and appends exception reports to a text log.
 * Both message methods test cases in order, return the first match, and otherwise fall back to a
 * general connection message. AddToLogFile writes to "logs.txt", resolved against the process's
 * current working directory, and reports failure through its return value instead of throwing.
 */
using System;
using System.IO;
using System.Net;

namespace BelleLia.DataAccess
{
    public static class WebExceptionHandel
    {
        /// <summary>
        /// For example, a WebException whose Status is Timeout yields the time-out text, while a
        /// status not listed here, such as ProtocolError, gets the fallback.
        /// </summary>
        public static string Handel(WebException ex)
        {
            if (ex.Status == WebExceptionStatus.ConnectFailure) return "Check your Internet connection , The remote service point could not be contacted.";
            if (ex.Status == WebExceptionStatus.NameResolutionFailure) return "Check your Internet connection ,the name resolver could not resolve the host name.";
            if (ex.Status == WebExceptionStatus.ConnectionClosed) return "The connection is closed.";
            if (ex.Status == WebExceptionStatus.Timeout) return "Request time-out.";
            if (ex.Status == WebExceptionStatus.ReceiveFailure) return "A complete response was not received from the server.";
            if (ex.Status == WebExceptionStatus.SendFailure) return "A complete request could not be sent to the server.";

            return "Check your Internet connection.";

        }
        /// <summary>
        /// The response is dereferenced without a check, so callers must pass a non-null one, which
        /// a ProtocolError WebException carries.
        /// </summary>
        public static string HandelProtocolError(HttpWebResponse HttpWebResponseEX)
        {
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.NotFound) return "Requested resource does not exit on the server.";
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.Unauthorized) return "username and password is not invalid";
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.Unauthorized) return "Requested resource requires authentication.";
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.BadRequest) return "The request could not be understood by the server.";
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.Gone) return "Requested resource is no longer available.";
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.NoContent) return "The requeste has been successfully proccessed and the response is blank.";
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.ServiceUnavailable) return "The server is unavailable, usually due to high load or maintenance.";

            return "Check your Internet connection.";
        }

        public static bool AddToLogFile(Exception EX, String Note = "")
        {
            try
            {
                if (!File.Exists("logs.txt"))
                {
                    // File.Create returns an open stream; disposing it at once releases the file
                    // so AppendText can open it.
                    File.Create("logs.txt").Dispose();
                }
                using (StreamWriter W = File.AppendText("logs.txt"))
                {
                    // Each entry is a header line with the local time, the note, then the
                    // exception's full ToString text (message and stack trace) when one is given;
                    // a null exception writes only the first two lines.
                    W.WriteLine(" ********************** date:" + DateTime.Now.ToString() + " **************** ");
                    W.WriteLine("Notes: " + Note);
                    if (EX != null)
                    {
                        W.WriteLine(EX);
                    }
                }
                return true;
            }
            catch (Exception E)
            {
                // Any I/O failure, such as a locked file or a folder without write access, gives
                // false, so logging from inside a catch block never throws a second exception.
                return false;
            }

        }
    }
}
