/*
 * Checks that a WebDAV address under the configured cloud URL maps to a path under the offline
 * root and maps back unchanged, and that the local resource model tells a file path from a folder
 * path.
 */
using MileNor.Constants;
using MileNor.SyncEngin;
using Xunit;

namespace MileNor.Tests
{
    public class DAVMappingTests
    {
        [Fact]
        public void CloudAddressMapsToOfflinePathAndBack()
        {
            // The offline root is set first because both mapping directions are checked against
            // it.
            SyncPaths.OfflineFolderRoot = @"C:\Users\ann\RenraRio";
            string cloud = MileNor.Properties.Settings.Default.CloudUrl + "/remote.php/webdav/docs/a b.txt";
            string local = cloud.MapToLocal();
            Assert.Equal(@"C:\Users\ann\RenraRio\docs\a b.txt", local);
            Assert.Equal(cloud, local.MapToCloud());
            Assert.False(new DAVLocalResourceModel(local).IsFolder);
            Assert.True(new DAVLocalResourceModel(@"C:\Users\ann\RenraRio\docs").IsFolder);
        }
    }
}
