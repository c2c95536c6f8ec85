/*
 * Maps an XML document rooted at <ocs>, with a <meta> status block and a <data> block describing
 * one share, onto classes for XmlSerializer. Ocs is the type to deserialize. Its Meta and Data
 * properties take the element names from their XmlElement attributes. The XmlRoot attributes on
 * Meta and Data apply only when those classes are serialized on their own.
 */
using System.Xml.Serialization;

namespace BelleLia.Models
{
    /// <summary>
    /// Only groups the nested types, which are reached as ShareINFO.Ocs, ShareINFO.Meta and
    /// ShareINFO.Data; it has no members of its own.
    /// </summary>
    public class ShareINFO
    {
        [XmlRoot(ElementName = "meta")]
        public class Meta
        {
            /// <summary>
            /// Status code and message stay as raw text, so callers must compare or parse them
            /// themselves.
            /// </summary>
            [XmlElement(ElementName = "status")]
            public string Status { get; set; }
            [XmlElement(ElementName = "statuscode")]
            public string Statuscode { get; set; }
            [XmlElement(ElementName = "message")]
            public string Message { get; set; }
        }

        /// <summary>
        /// Every value, including ids, permissions, times and flags, is kept as a string. An
        /// element missing from the XML leaves its property null.
        /// </summary>
        [XmlRoot(ElementName = "data")]
        public class Data
        {
            [XmlElement(ElementName = "id")]
            public string Id { get; set; }
            [XmlElement(ElementName = "share_type")]
            public string Share_type { get; set; }
            [XmlElement(ElementName = "uid_owner")]
            public string Uid_owner { get; set; }
            [XmlElement(ElementName = "displayname_owner")]
            public string Displayname_owner { get; set; }
            [XmlElement(ElementName = "permissions")]
            public string Permissions { get; set; }
            /// <summary>
            /// Kept as the element's text; nothing here converts it to a time.
            /// </summary>
            [XmlElement(ElementName = "stime")]
            public string Stime { get; set; }
            [XmlElement(ElementName = "parent")]
            public string Parent { get; set; }
            [XmlElement(ElementName = "expiration")]
            public string Expiration { get; set; }
            [XmlElement(ElementName = "token")]
            public string Token { get; set; }
            [XmlElement(ElementName = "uid_file_owner")]
            public string Uid_file_owner { get; set; }
            [XmlElement(ElementName = "note")]
            public string Note { get; set; }
            [XmlElement(ElementName = "displayname_file_owner")]
            public string Displayname_file_owner { get; set; }
            [XmlElement(ElementName = "path")]
            public string Path { get; set; }
            [XmlElement(ElementName = "item_type")]
            public string Item_type { get; set; }
            [XmlElement(ElementName = "mimetype")]
            public string Mimetype { get; set; }
            [XmlElement(ElementName = "storage_id")]
            public string Storage_id { get; set; }
            [XmlElement(ElementName = "storage")]
            public string Storage { get; set; }
            [XmlElement(ElementName = "item_source")]
            public string Item_source { get; set; }
            [XmlElement(ElementName = "file_source")]
            public string File_source { get; set; }
            [XmlElement(ElementName = "file_parent")]
            public string File_parent { get; set; }
            [XmlElement(ElementName = "file_target")]
            public string File_target { get; set; }
            [XmlElement(ElementName = "share_with")]
            public string Share_with { get; set; }
            [XmlElement(ElementName = "share_with_displayname")]
            public string Share_with_displayname { get; set; }
            [XmlElement(ElementName = "url")]
            public string Url { get; set; }
            [XmlElement(ElementName = "mail_send")]
            public string Mail_send { get; set; }
        }

        /// <summary>
        /// Entry type for deserializing a whole response; it matches the document's root element
        /// name.
        /// </summary>
        [XmlRoot(ElementName = "ocs")]
        public class Ocs
        {
            [XmlElement(ElementName = "meta")]
            public Meta Meta { get; set; }
            [XmlElement(ElementName = "data")]
            public Data Data { get; set; }
        }
    }
}
