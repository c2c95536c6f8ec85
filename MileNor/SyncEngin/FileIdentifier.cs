using MileNor.SyncEngin;
using MileNor.DataAccess;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MileNor.SyncEngin
{
    /// <summary>
    /// see :https://docs.microsoft.com/en-us/windows/win32/api/fileapi/ns-fileapi-by_handle_file_information
    /// </summary>
    public class FileIdentifier
    {

        [DllImport("ntdll.dll", SetLastError = true)]
        public static extern IntPtr NtQueryInformationFile(IntPtr fileHandle, ref IO_STATUS_BLOCK IoStatusBlock, IntPtr pInfoBlock, uint length, FILE_INFORMATION_CLASS fileInformation);

        /// <summary>
        /// This struct receives the 64-bit file number when NtQueryInformationFile is called with
        /// FileInternalInformation.
        /// </summary>
        public struct _FILE_INTERNAL_INFORMATION
        {
            public UInt64 IndexNumber;
        }

        public enum FILE_INFORMATION_CLASS
        {
            FileDirectoryInformation = 1,
            FileFullDirectoryInformation = 2,
            FileBothDirectoryInformation = 3,
            FileBasicInformation = 4,
            FileStandardInformation = 5,
            FileInternalInformation = 6
        }

        public struct IO_STATUS_BLOCK
        {
            uint status;
            ulong information;
        }


        /// <summary>
        /// The field order and sizes must match the Win32 structure exactly, because it is filled
        /// by marshalling through the out parameter.
        /// </summary>
        public struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(
            IntPtr hFile,
            out BY_HANDLE_FILE_INFORMATION lpFileInformation
        );
        /// <summary>
        /// Get the unique reference Id and Volume Id for the current filename. 
        /// File ID (FileId.LowPart, FileId.HighPart)
        /// A file or directory is uniquely identified on a volume by its file reference number. 
        /// Beginning with the NTFS file system in Microsoft® Windows® 2000, a file reference number consists of a file number of up to 48 bits plus a sequence number of up to 16 bits. 
        /// Each sequence number is incremented each time its file number is reused. 
        /// The Windows NTFS file system makes a best effort to generate unique file reference numbers, but does not guarantee uniqueness. 
        /// Volume ID (dwVolumeSerialNumber)
        /// Each volume on a system has a serial number, formed when the volume is formatted. 
        /// On a FAT32 file system, the serial number for the volume is stored in the file allocation table. 
        /// On an NTFS volume, the serial number for the volume is stored in the boot sector. 
        /// The dwVolumeSerialNumber member is used to determine whether two file names resolve to the same file when it and either the nFileIndexHigh or nFileIndexLow members are used together to identify a file. 
        /// Note that the serial number is returned to the application through the lpVolumeSerialNumber parameter of the GetVolumeInformation function.
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static string GetFileID(string FilePath)
        {
            try
            {
                // DriveInfo takes the root of the full path, so relative paths resolve against the
                // current directory first.
                var drive = new DriveInfo((new FileInfo(FilePath)).FullName);
               
                  
                // Only NTFS yields a file number this code relies on; every other file system
                // returns null.
                if (drive.DriveFormat == "NTFS")  
                {
                    if (File.Exists(FilePath))
                    {
                        var fileInfo = new BY_HANDLE_FILE_INFORMATION();

                        //Get file handler
                        var file = new FileInfo(FilePath);
                        // Sharing ReadWrite lets the handle open even while another process has
                        // the file open for writing, which a plain Read share would refuse.
                        using (FileStream fileStream = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The return value is not checked; on failure the structure stays
                            // zeroed and the computed number is 0.
                            GetFileInformationByHandle(fileStream.Handle, out fileInfo);
                            fileStream.Close();
                        }

                        //File unique ID                         
                        var fileIndex = ((ulong)fileInfo.FileIndexHigh << 32) + fileInfo.FileIndexLow;

                        return fileIndex.ToString();
                    }
                    else
                    {
                        //File already deleted or renamed!, need association with its db record  
                        try
                        { 
                            // Once the file is gone from disk, its number can only come from an
                            // earlier history row recorded under the same path.
                            using (MileNor.DB.SyncDBContext db = new MileNor.DB.SyncDBContext())
                            {
                                // First throws when no row matches; the catch below turns that
                                // into a null result.
                                var storedFileId = db.SyncHistory.Where(x => x.FilePathByName == FilePath.Trim() && x.FileID!=null).First().FileID;

                           
                                    // A blank stored number counts as no number, so callers get
                                    // null rather than an empty string.
                                    if (storedFileId.Trim() != "")
                                    {
                                     return storedFileId;
                                }

                                return null;
                            }
                        }catch(Exception ex)
                        {
                            WebExceptionHandel.AddToLogFile(ex, "GetFileID() func");
                            return null;
                        }
                    }
                }
                else
                {

                    return null;
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GetFileID() func");
                return null;
            }
        }
    }
}
