/*
 * Supplies credentials for requests to the cloud server, taken either from the signed-in user held
 * in UserSessionINFO or from a name and password passed in. The clients in this namespace inherit
 * from this class and call its static helpers for each request.
 */
using System;
using System.Net;
using System.Text;
using BelleLia.Constants;

namespace BelleLia.DataAccess
{
    public class Credentials
    {
        public static NetworkCredential GetNetworkCredential()
        {
            // Reads the session fields at call time, so it reflects whatever the last sign-in
            // attempt stored.
            return new NetworkCredential(UserSessionINFO.UserName, UserSessionINFO.UserPassWord);
        }

        public static string GetHeaderAuthorization(string UserNAme, string UserPassword)
        {
            // Basic scheme: the name and password are joined by a colon, encoded as ISO-8859-1
            // bytes, then Base64-encoded; for example, "a" and "b" give "a:b" and the header
            // "Basic YTpi".
            var Authorize = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(UserNAme + ":" + UserPassword));
            return "Basic " + Authorize;
        }
        public static string GetHeaderAuthorization()
        {
            var Authorize = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(UserSessionINFO.UserName + ":" + UserSessionINFO.UserPassWord));
            return "Basic " + Authorize;
        }

        public static string GetHeaderAuthorization_()
        {
            return string.Empty;
        }
    }
}
