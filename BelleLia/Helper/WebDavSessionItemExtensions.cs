/*
 * Converts a WebDAV listing item into the app's ResourceInfo model. It copies the standard
 * properties first, using defaults for missing values, then reads the server-specific properties
 * in the NsOc namespace from AdditionalProperties. Each extra property is copied only when its key
 * is present, and empty text becomes 0, false or null depending on the field. Numeric fields use
 * long.Parse, so non-numeric text throws; GetResourcesList catches that per item and skips the
 * item.
 */
using System;
using System.Xml.Linq;
using DecaTec.WebDav;
using DecaTec.WebDav.Tools;
using BelleLia.Constants;

namespace BelleLia.Helper
{
    public static class WebDavSessionItemExtensions
    {
        /// <summary>
        /// The namespace for every XName key built below; it must match the server's property
        /// namespace exactly, or no key is found.
        /// </summary>
        public const string NsOc = @"http://owncloud.org/ns";

        /// <summary>
        /// Method which converts a WebDavSessionItem into a single WebDAV resource/ list element.
        /// </summary>
        /// <param name="item">webDav sessions item</param>
        /// <param name="ResourceBaseUri">the url base of item resource</param>
        public static Models.ResourceInfo ToResourceInfo(this WebDavSessionItem item, string ResourceBaseUri)
        {
            Models.ResourceInfo resource = new Models.ResourceInfo();

            //item is a folder
            resource.IsFolder = item.IsFolder ?? false;
            // A folder gets the type "dav/directory"; a file keeps its own content type.
            resource.ContentType = resource.IsFolder ? "dav/directory" : item.ContentType;
            //tme of creation 
            resource.Created = item.CreationDate ?? DateTime.MinValue;
            resource.ETag = item.ETag;
            // A missing date becomes DateTime.MinValue rather than null, so MinValue means the
            // server gave none.
            resource.LastModified = item.LastModified ?? DateTime.MinValue;
            resource.Name = item.Name;
            resource.QuotaAvailable = item.QuotaAvailableBytes ?? 0;
            // Missing quota values become 0. For the size that follows, a non-zero ContentLength
            // wins, otherwise QuotaUsed applies: ContentLength 0 with QuotaUsedBytes 4096 gives
            // Size 4096.
            resource.QuotaUsed = item.QuotaUsedBytes ?? 0;
            //item file size
            resource.Size = item.ContentLength != null && item.ContentLength != 0 ? (long)item.ContentLength : item.QuotaUsedBytes ?? 0;
            //resource HREF
            resource.ResourceBaseUri = ResourceBaseUri;

            #region Specific Additional WebDAV Properties

            ////Additional WebDav properties.
            var additionalProperty = item.AdditionalProperties;

            // Without additional properties, only the standard fields above are set.
            if (additionalProperty != null)
            {
                ////Checksums
                XName key = XName.Get("checksums", WebDavSessionItemExtensions.NsOc);

                // ContainsKey is checked first because the indexer throws for a missing key.
                if (additionalProperty.ContainsKey(key))
                {
                    resource.Checksums = additionalProperty[key];
                }

                ////Comments count
                key = XName.Get("comments-count", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    string commentsCountString = additionalProperty[key];
                    // An empty count gives 0; non-numeric text throws FormatException.
                    resource.CommentsCount = string.IsNullOrEmpty(commentsCountString) ? 0 : long.Parse(commentsCountString);
                }

                ////Comments HREF
                key = XName.Get("comments-href", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    string commentsHrefString = additionalProperty[key];
                    // The relative link is joined onto the configured cloud URL as the base; an
                    // empty value leaves the link null.
                    resource.CommentsHref = string.IsNullOrEmpty(commentsHrefString) ? null : UriHelper.CombineUri(new Uri(Properties.Settings.Default.CloudUrl), new Uri(commentsHrefString, UriKind.Relative));
                }

                ////Comments unread
                key = XName.Get("comments-unread", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    string commentsUnreadString = additionalProperty[key];
                    resource.CommentsUnread = string.IsNullOrEmpty(commentsUnreadString) ? 0 : long.Parse(commentsUnreadString);
                }

                ////Favorite
                key = XName.Get("favorite", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    string favoriteString = additionalProperty[key];
                    // Only the exact text "1" counts as a favorite; "0", "true" or empty all give
                    // false.
                    resource.IsFavorite = string.IsNullOrEmpty(favoriteString) ? false : string.CompareOrdinal(favoriteString, "1") == 0;
                }

                ////File id
                key = XName.Get("fileid", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    resource.FileId = additionalProperty[key];
                }

                //Has preview
                key = XName.Get("has-preview", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    string hasPreviewString = additionalProperty[key];
                    // As with favorite, only "1" sets HasPreview.
                    resource.HasPreview = string.IsNullOrEmpty(hasPreviewString) ? false : string.CompareOrdinal(hasPreviewString, "1") == 0;
                }

                ////Id
                key = XName.Get("id", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    resource.Id = additionalProperty[key];
                }

                //// Owner display name
                key = XName.Get("owner-display-name", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    resource.OwnerDisplayName = additionalProperty[key];
                }

                //// Owner ID
                key = XName.Get("owner-id", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    resource.OwnderId = additionalProperty[key];
                }

                ////Share types
                key = XName.Get("share-types", WebDavSessionItemExtensions.NsOc);

                // The non-empty check guards Substring(0, 1), which throws on an empty string.
                if (additionalProperty.ContainsKey(key) && !string.IsNullOrEmpty(additionalProperty[key]))
                {
                    // The property holds the text of its share-type elements run together, one
                    // digit each, so an item shared in several ways keeps the first listed type.
                    resource.ShareTypes = (OcsShareType)int.Parse(additionalProperty[key].Substring(0, 1));
                }

                ////Size
                key = XName.Get("size", WebDavSessionItemExtensions.NsOc);

                if (additionalProperty.ContainsKey(key))
                {
                    string sizeString = additionalProperty[key];
                    // This replaces the size chosen earlier whenever the key is present; an empty
                    // value sets 0 even if ContentLength was non-zero.
                    resource.Size = string.IsNullOrEmpty(sizeString) ? 0 : long.Parse(sizeString);
                }
            }

            #endregion

            return resource;
        }
    }
}
