/*
 * Builds the sign-in data the data layer sends to the server from the current session's user name
 * and password, either as a NetworkCredential object or as an HTTP Basic Authorization header
 * value.
 */
using System;
using System.Net;
using System.Net.Security;

namespace MileNor.DataAccess
{
    public class Credentials
    {
        public static NetworkCredential GetNetworkCredential()
        {
            // Sets a process-wide check for later HTTPS requests that go through
            // ServicePointManager, which accepts a server certificate only when no SSL policy
            // errors are reported.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            return new NetworkCredential(MileNor.Constants.UserSessionINFO.UserName, MileNor.Constants.UserSessionINFO.UserPassWord);
        }
        public static string GetHeaderAuthorization(string UserNAme, string UserPassword)
        {
            // Encodes "name:password" as ISO-8859-1 bytes and then as Base64. For example, name
            // "a" and password "b" give "YTpi", so the method returns "Basic YTpi".
            string svcCredentials = Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(UserNAme + ":" + UserPassword));
            return "Basic " + svcCredentials;
        }
        public static string GetHeaderAuthorization()
        {
            // Uses the same encoding as the overload above, but reads the name and password from
            // the session instead of from parameters.
            string svcCredentials = Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(MileNor.Constants.UserSessionINFO.UserName + ":" + MileNor.Constants.UserSessionINFO.UserPassWord));
            return "Basic " + svcCredentials;
        }
    }
}
