namespace BelleLia.Constants
{
    /// <summary>
    /// The signed-in user: the credentials given at sign-in and the OCS user document the server
    /// returned for them.
    /// </summary>
    public static class UserSessionINFO
    {
        public static string UserName { get; set; }

        public static string UserPassWord { get; set; }

        public static Models.UserINFO.Ocs UserINFO { get; set; }
    }
}
