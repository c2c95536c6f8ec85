using System;
using BelleLia.Constants;

namespace BelleLia.Models
{
    /// <summary>
    /// One WebDAV item of a listing, as WebDavSessionItemExtensions.ToResourceInfo fills it.
    /// </summary>
    public class ResourceInfo
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public bool IsFolder { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public string ETag { get; set; }
        public long QuotaAvailable { get; set; }
        public long QuotaUsed { get; set; }
        public long Size { get; set; }
        public string Checksums { get; set; }
        public long CommentsCount { get; set; }
        public Uri CommentsHref { get; set; }
        public long CommentsUnread { get; set; }
        public bool IsFavorite { get; set; }
        public string FileId { get; set; }
        public bool HasPreview { get; set; }
        public string Id { get; set; }
        public string OwnerDisplayName { get; set; }
        public string OwnderId { get; set; }
        public OcsShareType ShareTypes { get; set; }

        /// <summary>
        /// The address of the folder that holds the item.
        /// </summary>
        public string ResourceBaseUri { get; set; }

        /// <summary>
        /// The item's own address.
        /// </summary>
        public string ResourceBaseUriByName => ResourceBaseUri + "/" + Name;
    }
}
