/*
 * Wraps one WebDavSession rooted at the configured cloud URL and signed in with the session
 * credentials, and exposes listing, favorite toggling and basic file operations on it.
 * GetResourcesList turns each listed item into a ResourceInfo through the ToResourceInfo
 * extension. The remaining operations pass straight to the session. Credentials are read once, in
 * the constructor, so UserSessionINFO must already hold the user (IsUserLogIN sets it), and a
 * later change of user needs a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using DecaTec.WebDav;
using DecaTec.WebDav.Tools;
using BelleLia.Helper;
using BelleLia.Models;

namespace BelleLia.DataAccess
{
    class DecaWebDAVClient : Credentials
    {
        /// <summary>
        /// Owned by this instance and released only through Dispose.
        /// </summary>
        private readonly WebDavSession _dav;
        public DecaWebDAVClient()
        {
            NetworkCredential networkCredentials = Credentials.GetNetworkCredential();
            var clientHandler = new HttpClientHandler { Credentials = networkCredentials };
            // An infinite timeout means no request is cut off by the client, however long a
            // transfer runs, and a stalled connection waits without limit.
            _dav = new WebDavSession(Properties.Settings.Default.CloudUrl, clientHandler, false)
            {
                Timeout = System.Threading.Timeout.InfiniteTimeSpan,
            };
        }

        /// <summary>
        /// List WebDavSessionItem
        /// </summary>
        /// <param name="ResourcePathUri">folder Path</param>
        public async Task<List<ResourceInfo>> GetResourcesList(string ResourcePathUri)
        {
            try
            {
                var resources = new List<ResourceInfo>();
                // The allprop PROPFIND asks for every property, which is what fills the
                // AdditionalProperties that ToResourceInfo reads.
                var sessionItems = await _dav.ListAsync(ResourcePathUri, WebDavArtifacts.PropFind.CreatePropFindAllProp(), UriKind.Absolute);
                foreach (WebDavSessionItem sessionItem in sessionItems)
                {
                    try
                    {
                        ResourceInfo resource = sessionItem.ToResourceInfo(ResourcePathUri);
                        resources.Add(resource);
                    }

                    catch (Exception ex)
                    {
                        // Skipping the item keeps one malformed entry, such as a property that
                        // fails to parse, from losing the whole listing.
                        WebExceptionHandel.AddToLogFile(ex, "GetResourcesList() func " );
                        continue;
                    }
                }

                // Ordering by a boolean in descending order puts true first, so the folder with
                // this exact name moves to the top; OrderBy is stable, so the others keep the
                // server's order, e.g. [fileA, that folder, folderB] becomes [that folder, fileA,
                // folderB].
                return (from r in resources orderby r.IsFolder && r.Name == "OutLook Uploads" descending select r).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Check your Internet connection and try again .", "RenraRio");
                WebExceptionHandel.AddToLogFile(ex, "GetResourcesList() func ");
                // Callers get null, not an empty list, when the listing itself fails, and must
                // check for it.
                return null;
            }
        }

        public async Task<bool> ToggleFavorite(string ParentPath, string Name)
        {
            try
            {
                // The parent is listed again so the item carries its current properties before it
                // is changed and written back.
                var resources = await _dav.ListAsync(ParentPath, WebDavArtifacts.PropFind.CreatePropFindAllProp(), UriKind.Absolute);
                var item = resources.FirstOrDefault(x => x.Name == Name);
                if (item == null) return false;
                string isFavorite = item.AdditionalProperties["favorite"];
                // Null, empty or "0" becomes "1"; any other value, such as "1", becomes "0".
                if (string.IsNullOrEmpty(isFavorite) || string.CompareOrdinal(isFavorite, "0") == 0)
                    item.AdditionalProperties["favorite"] = "1";
                else item.AdditionalProperties["favorite"] = "0";

                // Sends the changed item back to the server and returns the session's success
                // flag.
                return await _dav.UpdateItemAsync(item);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GetResourcesList() func ");
                return false;
            }

           
        }

        /// <summary>
        /// These wrappers catch nothing, so network or server exceptions reach the caller, unlike
        /// the two methods above.
        /// </summary>
        public async Task<bool> Exists(string path)
        {
            return await _dav.ExistsAsync(path);
        }

        public async Task<bool> CreateDirectory(string path)
        {
            return await _dav.CreateDirectoryAsync(path);
        }

        public async Task<bool> Delete(string path)
        {
            return await _dav.DeleteAsync(path);
        }

        public async Task<bool> Copy(string source, string destination)
        {
            return await _dav.CopyAsync(source, destination);
        }

        public async Task<bool> Move(string source, string destination)
        {
            return await _dav.MoveAsync(source, destination);
        }

        #region IDisposable Support
        /// <summary>
        /// The class does not declare IDisposable, so owners must call this method directly to
        /// release the session.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dav?.Dispose();
            }
        }

        #endregion
    }
}
