/*
 * Tests the add-in's data access against the server from CloudServerFixture. The calls covered are
 * the status and sign-in calls, share creation, a WebDAV upload, and folder copy, move, delete and
 * favorite through DecaWebDAVClient. A PROPFIND listing is turned into ResourceInfo objects to
 * check them. Before each test, the constructor writes the fixture's user name and password into
 * the static UserSessionINFO. That state is static, so anything else a test leaves there is seen
 * by the tests that run after it.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using BelleLia.Constants;
using BelleLia.DataAccess;
using BelleLia.Helper;
using DecaTec.WebDav;
using Xunit;

namespace BelleLia.Tests
{
    [Collection("cloud")]
    public class DataAccessTests
    {
        private readonly CloudServerFixture cloud;

        public DataAccessTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
            UserSessionINFO.UserName = CloudServerFixture.UserName;
            UserSessionINFO.UserPassWord = CloudServerFixture.Password;
        }

        [Fact]
        public void SignInFillsSessionAndStoresEncryptedPassword()
        {
            Assert.True(WebRequestClient.GETServerStatue().Result.Installed);
            // Clears the user info first, so the asserts below show that IsUserLogIN filled it
            // rather than an earlier test.
            UserSessionINFO.UserINFO = null;

            Assert.True(WebRequestClient.IsUserLogIN(CloudServerFixture.UserName, CloudServerFixture.Password).Result);

            Assert.Equal(CloudServerFixture.UserName, UserSessionINFO.UserINFO.Data.Id);
            // The quota is compared as a string; 1073741824 is 1024 × 1024 × 1024 bytes.
            Assert.Equal("1073741824", UserSessionINFO.UserINFO.Data.Quota.Total);
            var settings = new UserSettings();
            Assert.Equal(CloudServerFixture.UserName, settings.GetSetting("UserName"));
            // After sign-in the settings hold the password in encrypted form, and decrypting it
            // gives back the original.
            Assert.NotEqual(CloudServerFixture.Password, settings.GetSetting("UserPassword"));
            Assert.Equal(CloudServerFixture.Password, CryptographyHelper.Decrypt(settings.GetSetting("UserPassword")));
        }

        [Fact]
        public void WrongPasswordGivesTheServersFailureDocument()
        {
            // A wrong password throws nothing: the parsed reply comes back with Meta.Status
            // "failure".
            var info = WebRequestClient.GETUserINFO(CloudServerFixture.UserName, "wrong").Result;
            Assert.Equal("failure", info.Meta.Status);
        }

        [Fact]
        public void UploadedFileSharesAsLinkAndMissingPathFails()
        {
            // The session is built with disposeHandler false, so disposing the session leaves the
            // handler undisposed.
            var handler = new HttpClientHandler { Credentials = Credentials.GetNetworkCredential() };
            using (var session = new WebDavSession(cloud.WebDav, handler, false))
            using (var stream = new MemoryStream(new byte[] { 1, 2, 3 }))
            {
                // Uploads three bytes to the user's WebDAV root with the MIME type for .pdf and no
                // progress reporter.
                Assert.True(session.UploadFileWithProgressAsync(cloud.WebDav + "/report.pdf", stream, MimeTypeMap.GetMimeType(".pdf"), null, CancellationToken.None).Result);
            }

            // A read-only link share with a password. Its URL must start with the server's address
            // followed by /s/.
            var share = WebRequestClient.CreateNewShare("report.pdf", "", OcsShareType.Link, OcsPermission.Read, false, "pw123").Result;
            Assert.Equal("ok", share.Meta.Status);
            Assert.StartsWith(cloud.Url + "/s/", share.Data.Url);

            // Sharing a path that does not exist gives a failure status, not an exception.
            var missing = WebRequestClient.CreateNewShare("nothing.pdf", "", OcsShareType.Link, OcsPermission.All, null, "").Result;
            Assert.Equal("failure", missing.Meta.Status);

            // Shared in two ways, the listed item keeps the first share type.
            Assert.Equal("ok", WebRequestClient.CreateNewShare("report.pdf", "bob@renrario.test", OcsShareType.Email, OcsPermission.Read, null, "").Result.Meta.Status);
            Assert.Equal(OcsShareType.Link, List(cloud.WebDav).Single(i => i.Name == "report.pdf").ShareTypes);
        }

        [Fact]
        public void FolderOperationsFavoriteAndListing()
        {
            var dav = new DecaWebDAVClient();
            // The space and parentheses in the name make every call below escape the URL.
            const string name = "Photos (2020)";
            string box = cloud.WebDav + "/" + name;
            Assert.True(dav.CreateDirectory(box).Result);
            Assert.True(dav.Exists(box).Result);
            // Copy to "…2" and then move to "…3". The Exists check that follows proves the move
            // removed its source.
            Assert.True(dav.Copy(box, box + "2").Result);
            Assert.True(dav.Move(box + "2", box + "3").Result);
            Assert.False(dav.Exists(box + "2").Result);
            Assert.True(dav.Delete(box + "3").Result);
            Assert.False(dav.Exists(box + "3").Result);
            // Writes straight into the server's data folder, which keeps each user's files under a
            // subfolder named after the user. The note holds 5 bytes.
            File.WriteAllText(Path.Combine(cloud.Folder, CloudServerFixture.UserName, name, "note.txt"), "hello");

            Assert.True(dav.ToggleFavorite(cloud.WebDav, name).Result);

            // GetResourcesList names a WPF message box, so the listing is read as it reads it.
            var folder = List(cloud.WebDav).Single(i => i.Name == name);
            Assert.True(folder.IsFolder);
            Assert.True(folder.IsFavorite);
            Assert.Equal("dav/directory", folder.ContentType);
            // The folder reports size 5, the same as the one 5-byte file it holds.
            Assert.Equal(5, folder.Size);
            // Single holds because note.txt is the only child, and the listing leaves out the
            // folder itself.
            var file = List(folder.ResourceBaseUriByName).Single();
            Assert.False(file.IsFolder);
            Assert.False(file.IsFavorite);
            Assert.Equal("note.txt", file.Name);
            Assert.Equal("text/plain", file.ContentType);
            Assert.Equal(5, file.Size);
            Assert.False(string.IsNullOrEmpty(file.FileId));
            Assert.NotEqual(folder.FileId, file.FileId);
        }

        /// <summary>
        /// Lists the children of path with a PROPFIND of Depth 1 asking for all properties, and
        /// maps each item with ToResourceInfo, using path as the base.
        /// </summary>
        private static System.Collections.Generic.List<Models.ResourceInfo> List(string path)
        {
            var handler = new HttpClientHandler { Credentials = Credentials.GetNetworkCredential() };
            using (var session = new WebDavSession(path, handler, false))
            {
                return session.ListAsync(path, WebDavArtifacts.PropFind.CreatePropFindAllProp(), System.UriKind.Absolute).Result
                    .Select(item => item.ToResourceInfo(path)).ToList();
            }
        }
    }
}
