/*
 * Keeps the signed-in user's state in static properties for the whole process. Login code stores
 * the name and password, and a successful login stores the server's Ocs reply in UserINFO. Every
 * property from Enabled onward reads UserINFO.Data, so reading one before a successful login
 * throws a NullReferenceException.
 */
using System;
using System.Windows.Media.Imaging;
using static BelleLia.Models.UserINFO;

namespace MileNor.Constants
{

    public static class UserSessionINFO
    {
        // UserIdentificationinformation
        public static string UserName { get; set; }

        /// <summary>
        /// Set in plain text by both the login and the automatic session start, and read by the
        /// contact window to prefill its password box.
        /// </summary>
        public static string UserPassWord { get; set; }

        public static string UserEmail { get; set; }


        public static BitmapImage UserProfileImage { get; set; }


        // Server INFO



        public static Ocs UserINFO { get; set; }



        #region META 
        public static string Enabled { get => UserINFO.Data.Enabled; }



        public static string ID { get => UserINFO.Data.Id; }



        public static string StorageLocation { get => UserINFO.Data.StorageLocation; }



        /// <summary>
        /// The value must match the separator-free pattern "Mdyyyyhmmsstt" exactly under the
        /// invariant culture. A missing or differently shaped value yields the current local time
        /// rather than an error, so callers cannot tell a parsed time from the fallback.
        /// </summary>
        public static DateTime LastLogin
        {
            get
            {
              

                if (DateTime.TryParseExact(UserINFO.Data.LastLogin, format: "Mdyyyyhmmsstt", provider: System.Globalization.CultureInfo.InvariantCulture, style: System.Globalization.DateTimeStyles.None, out DateTime parsedLastDate))
                    return parsedLastDate;

                else return DateTime.Now;
            }
        }



        public static string Backend { get => UserINFO.Data.Backend; }



        public static string Subadmin { get => UserINFO.Data.Subadmin; }
        #endregion

        public static string Email { get => UserINFO.Data.Email; }



        public static string DisplayName { get => UserINFO.Data.Displayname; }



        public static string Phone { get => UserINFO.Data.Phone; }



        public static string Address { get => UserINFO.Data.Address; }



        public static string Website { get => UserINFO.Data.Website; }



        public static string Twitter { get => UserINFO.Data.Website; }



        public static string Language { get => UserINFO.Data.Language; }



        public static string Locale { get => UserINFO.Data.Locale; }



    }
}
