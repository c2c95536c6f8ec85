/*
 * Wraps a WebDAV session on the configured cloud address with exists, create-folder, delete, copy
 * and move calls that return false instead of throwing. The constructor builds the session once,
 * with the handler's network credentials and no timeout, and Dispose releases it.
 */
using DecaTec.WebDav;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using MileNor.DataAccess;
using MileNor.SyncEngin;
using MimeKit;

namespace MileNor.SyncEngin
{
    class DAVDataAccess : Credentials
    {
        /// <summary>
        /// Public and also reachable through GetWebDavSession; whichever session it holds is the
        /// one every call and Dispose use.
        /// </summary>
        public WebDavSession _dav;

        public DAVDataAccess()
        {
            HttpClientHandler handler = new HttpClientHandler
            {
                Credentials = Credentials.GetNetworkCredential()
            };
            _dav = new WebDavSession(new Uri(Properties.Settings.Default.CloudUrl + "/remote.php/webdav/"), handler, false);
            // No client timeout, so a call waits for as long as the server takes.
            _dav.Timeout = Timeout.InfiniteTimeSpan;
        }

        public WebDavSession GetWebDavSession
        {
            get
            {
                return _dav;
            }
            set
            {
                _dav = value;
            }
        }
        public async Task<bool> Exists(string path)
        {
            try
            {
                // Any exception, such as a network failure, also yields false, so false does not
                // prove the path is missing.
                return await _dav.ExistsAsync(path);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> CreateDirectory(string path)
        {
            try
            {
                // A failed request and a refused creation both return false.
                return await _dav.CreateDirectoryAsync(path);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> Delete(string path)
        {
            try
            {
                return await _dav.DeleteAsync(path);

            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> Copy(string source, string destination)
        {
            try
            {
                // Copy and Move give no error detail: a thrown exception and a refused request
                // both come back as false.
                return await _dav.CopyAsync(source, destination);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> Move(string source, string destination)
        {
            try
            {
                return await _dav.MoveAsync(source, destination);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call skips a session that was set to null through
                // GetWebDavSession.
                _dav?.Dispose();
            }
        }
    }

}
