/*
 * Turns network failures into short messages for the user and appends error details to a log file.
 * Handel looks only at the WebException status, and HandelProtocolError looks only at the HTTP
 * status code. Each falls back to asking the user to check the connection. AddToLogFile is the
 * sink that other classes call from their catch blocks. It returns false instead of throwing.
 */
using System;
using System.IO;
using System.Net;

namespace MileNor.DataAccess
{
    public static class WebExceptionHandel
    {
        /// <summary>
        /// Status values not listed here, including ProtocolError, give the generic connection
        /// message. A null exception throws when Status is read.
        /// </summary>
        public static string Handel(WebException ex)
        {
            if (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                return "Check your Internet connection , The remote service point could not be contacted.";

            }
            else if (ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                return "Check your Internet connection ,the name resolver could not resolve the host name.";
            }
            else if (ex.Status == WebExceptionStatus.ConnectionClosed)
            {
                return "The connection is closed.";
            }
            else if (ex.Status == WebExceptionStatus.Timeout)
            {
                return "Request time-out.";
            }
            else if (ex.Status == WebExceptionStatus.ReceiveFailure)
            {
                return "A complete response was not received from the server.";
            }
            else if (ex.Status == WebExceptionStatus.SendFailure)
            {
                return "A complete request could not be sent to the server.";
            }
            else
            {
                return "Check your Internet connection.";
            }
        }
        /// <summary>
        /// Picks a message by the response status code. For example, 401 gives the sign-in message
        /// and 500 falls to the generic one. A null response throws when StatusCode is read.
        /// </summary>
        public static string HandelProtocolError(HttpWebResponse HttpWebResponseEX)
        {
            if (HttpWebResponseEX.StatusCode == HttpStatusCode.NotFound)
            {
                return "Requested resource does not exit on the server.";
            }
            else if (HttpWebResponseEX.StatusCode == HttpStatusCode.Unauthorized)
            {
                return "username and password is not invalid";
            }
            else if (HttpWebResponseEX.StatusCode == HttpStatusCode.BadRequest)
            {
                return "The request could not be understood by the server.";
            }
            else if (HttpWebResponseEX.StatusCode == HttpStatusCode.Gone)
            {
                return "Requested resource is no longer available.";
            }
            else if (HttpWebResponseEX.StatusCode == HttpStatusCode.NoContent)
            {
                return "The requeste has been successfully proccessed and the response is blank.";
            }
            else if (HttpWebResponseEX.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                return "The server is unavailable, usually due to high load or maintenance.";
            }
            else
            {
                return "Check your Internet connection.";
            }
        }
       
        /// <summary>
        /// Appends a block to logs.txt, a relative path resolved against the process's current
        /// directory. The block holds a header line with the local time, the note, and the
        /// exception's ToString text when one is given. Passing null logs only the note. Any I/O
        /// error gives false, so a logging failure does not throw into the catch block that called
        /// it.
        /// </summary>
        public static bool AddToLogFile(Exception EX, string Note="")
        {
            try
            {
                string FileName = "logs.txt";
                if (!File.Exists(FileName))
                {
                    // The new file's stream is disposed at once, so it is not held open when
                    // AppendText opens the file.
                    File.Create(FileName).Dispose();
                }

                using (StreamWriter sw = File.AppendText(FileName))
                {
                    sw.WriteLine(" ********************** date:" + DateTime.Now.ToString() + " **************** ");
                    sw.WriteLine("Notes: "+ Note);
                    if (EX != null)
                    {
                        sw.WriteLine(EX);
                    }
                    
                }
                return true;
            }
            catch (Exception ex)
            {

                return false;
            }

        }
    }
}
