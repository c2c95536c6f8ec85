/*
 * Keeps a static, in-memory list of paths whose upload, download or rename is held back; each
 * entry is a path plus a direction. The Block methods add an entry only if that pair is absent,
 * the IS methods test for it, and the Clear methods remove every matching entry. AddBlockCase and
 * ClearBlockCase do the same for whatever direction is passed in. All callers share BlockedList,
 * and none of it is saved anywhere. The bool methods return false only if the list operation
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MileNor.SyncEngin
{
    class FileOpearationBlockEngin
    {
        #region Blocked Operations
        /// <summary>
        /// Each entry pairs one path with one direction, so a path blocked both ways has two
        /// entries.
        /// </summary>
        public struct BlockedData
        {
            public string LocalFile { get; set; }
            public BlockDirection FileBlockDirection { get; set; }
        }
        public enum BlockDirection
        {
            BlockUpload = 1, blockDownload = 2, BlockRename = 3
        }
        /// <summary>
        /// Drops every block of every direction at once.
        /// </summary>
        public static bool ClearBlockHistory()
        {
            try
            {
                BlockedList.Clear();
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
        /// <summary>
        /// Public and static, so any code can read or change it directly as well as through these
        /// methods.
        /// </summary>
        public static List<BlockedData> BlockedList = new List<BlockedData>();
        public static bool BlockUpload(string LocalFile_)
        {
            try
            {
                // Paths are compared with ordinal, case-sensitive string equality, so C:\A.txt and
                // c:\a.txt count as different entries.
                if (!BlockedList.Any(x => x.FileBlockDirection == BlockDirection.BlockUpload && x.LocalFile == LocalFile_))
                {
                    BlockedList.Add(new BlockedData() { FileBlockDirection = BlockDirection.BlockUpload, LocalFile = LocalFile_ });
                }

                // Returns true whether the entry was added or was already there.
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
        /// <summary>
        /// True only if an upload entry exists for exactly this path string.
        /// </summary>
        public static bool ISUploadBlocked(string LocalFile)
        {
            return BlockedList.Any(x => x.FileBlockDirection == BlockDirection.BlockUpload && x.LocalFile == LocalFile);
        }
        public static bool ClearUploadBlock(string LocalFile_)
        {
            try
            {
                // Removes only the upload entry for this path; download or rename blocks on the
                // same path stay in place.
                BlockedList.RemoveAll(x => x.LocalFile == LocalFile_ && x.FileBlockDirection == BlockDirection.BlockUpload);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool BlockDownload(string LocalFile_)
        {
            try
            {
                if (!BlockedList.Any(x => x.FileBlockDirection == BlockDirection.blockDownload && x.LocalFile == LocalFile_))
                {
                    BlockedList.Add(new BlockedData() { FileBlockDirection = BlockDirection.blockDownload, LocalFile = LocalFile_ });
                }

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
        public static bool ISDownloadBlocked(string LocalFile)
        {
            return BlockedList.Any(x => x.FileBlockDirection == BlockDirection.blockDownload && x.LocalFile == LocalFile);
        }
        public static bool ClearDownloadBlock(string LocalFile_)
        {
            try
            {
                BlockedList.RemoveAll(x => x.LocalFile == LocalFile_ && x.FileBlockDirection == BlockDirection.blockDownload);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool BlockRename(string LocalFile_)
        {
            try
            {
                if (!BlockedList.Any(x => x.FileBlockDirection == BlockDirection.BlockRename && x.LocalFile == LocalFile_))
                {
                    BlockedList.Add(new BlockedData() { FileBlockDirection = BlockDirection.BlockRename, LocalFile = LocalFile_ });
                }

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
        public static bool ISRenameBlocked(string LocalFile)
        {
            return BlockedList.Any(x => x.FileBlockDirection == BlockDirection.BlockRename && x.LocalFile == LocalFile);
        }
        public static bool ClearRenameBlock(string LocalFile_)
        {
            try
            {
                BlockedList.RemoveAll(x => x.LocalFile == LocalFile_ && x.FileBlockDirection == BlockDirection.BlockRename);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool AddBlockCase(BlockedData FileBlockedData)
        {
            try
            {
                // Uses the same duplicate check as the Block methods, but takes the direction from
                // the argument. For example, AddBlockCase with BlockRename acts like BlockRename
                // on the same path.
                if (!BlockedList.Any(x => x.LocalFile == FileBlockedData.LocalFile && x.FileBlockDirection == FileBlockedData.FileBlockDirection))
                {
                    BlockedList.Add(FileBlockedData);

                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool ClearBlockCase(BlockedData FileBlockedData)
        {
            try
            {
                // Removes every entry equal to the argument. Clearing an entry that is not there
                // still returns true.
                BlockedList.RemoveAll(x => x.LocalFile == FileBlockedData.LocalFile && x.FileBlockDirection == FileBlockedData.FileBlockDirection);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
        #endregion
    }
}
