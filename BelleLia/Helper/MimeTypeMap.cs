namespace BelleLia.Helper
{
    /// <summary>
    /// The content type of a file extension, such as ".pdf", as MimeKit knows it.
    /// </summary>
    public static class MimeTypeMap
    {
        public static string GetMimeType(string extension)
        {
            return MimeKit.MimeTypes.GetMimeType("file" + extension);
        }
    }
}
