/*
 * Checks which files the watcher's blacklist accepts, using real files in a temporary folder. It
 * also checks that the static block engine keeps upload and download blocks apart per path, and
 * that each block stays until it is cleared for its direction.
 */
using System.IO;
using MileNor.SyncEngin;
using Xunit;

namespace MileNor.Tests
{
    public class LocalRulesTests
    {
        [Theory]
        [InlineData("report.docx", true)]
        [InlineData("desktop.ini", false)]
        [InlineData("~$report.docx", false)]
        [InlineData("draft.tmp", false)]
        [InlineData("draft.TMP", true)]
        [InlineData(".hidden.txt", false)]
        public void WatcherAcceptsOnlyUserFiles(string name, bool accepted)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string file = Path.Combine(folder, name);
            // A real file is written because the check receives a FileInfo for an existing file.
            File.WriteAllText(file, "x");
            Assert.Equal(accepted, SystemWatcherBlackList.AcceptedFile(new FileInfo(file)));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BlocksAreKeptPerDirectionUntilCleared()
        {
            // Block history is static, so it is cleared first to start from a known empty state.
            FileOpearationBlockEngin.ClearBlockHistory();
            FileOpearationBlockEngin.BlockUpload(@"C:\Off\a.txt");
            FileOpearationBlockEngin.BlockUpload(@"C:\Off\a.txt");
            FileOpearationBlockEngin.BlockDownload(@"C:\Off\b.txt");

            Assert.True(FileOpearationBlockEngin.ISUploadBlocked(@"C:\Off\a.txt"));
            Assert.False(FileOpearationBlockEngin.ISDownloadBlocked(@"C:\Off\a.txt"));
            Assert.True(FileOpearationBlockEngin.ISDownloadBlocked(@"C:\Off\b.txt"));

            // One clear undoes two identical BlockUpload calls, so a repeated block is not counted
            // twice.
            FileOpearationBlockEngin.ClearUploadBlock(@"C:\Off\a.txt");
            Assert.False(FileOpearationBlockEngin.ISUploadBlocked(@"C:\Off\a.txt"));
            FileOpearationBlockEngin.ClearDownloadBlock(@"C:\Off\b.txt");
            Assert.False(FileOpearationBlockEngin.ISDownloadBlocked(@"C:\Off\b.txt"));
        }
    }
}
