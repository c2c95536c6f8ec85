/*
 * Process-wide sync locations: two fixed shell-folder GUID strings, plus drive and offline roots
 * that StartSession loads from settings.
 */
namespace MileNor.Constants
{
    public struct SyncPaths
    {
        public  static string VirtualDriveRootShellGUID = "6cce18f6-7d4f-4899-b0d5-4fc319885a9e";
        public static string OfflineFolderRootShellGUID = "956e534a-ac2b-4af3-96c1-bfc6a719f37b";

        public static string VirtualDriveRoot { get; set; }       
        public static string OfflineFolderRoot { get; set; }


    }
}
