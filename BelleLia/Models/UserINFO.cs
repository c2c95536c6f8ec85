/*
 * Maps an XML document rooted at <ocs>, with a <meta> block and a <data> block describing one user
 * account, onto classes for XmlSerializer. Ocs is the type to deserialize. Data nests a Quota
 * object and a Groups object, and every leaf value is kept as a string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelleLia.Models
{
    /// <summary>
    /// Its nested types share names with those in ShareINFO, so this outer class name keeps the two
    /// sets apart.
    /// </summary>
    public class UserINFO
    {
        [XmlRoot(ElementName = "meta")]
        public class Meta
        {
            [XmlElement(ElementName = "status")]
            public string Status { get; set; }
            [XmlElement(ElementName = "statuscode")]
            public string Statuscode { get; set; }
            [XmlElement(ElementName = "message")]
            public string Message { get; set; }
            /// <summary>
            /// Paging counts arrive as text, not numbers.
            /// </summary>
            [XmlElement(ElementName = "totalitems")]
            public string Totalitems { get; set; }
            [XmlElement(ElementName = "itemsperpage")]
            public string Itemsperpage { get; set; }
        }

        [XmlRoot(ElementName = "quota")]
        public class Quota
        {
            [XmlElement(ElementName = "free")]
            public string Free { get; set; }
            [XmlElement(ElementName = "used")]
            public string Used { get; set; }
            [XmlElement(ElementName = "total")]
            public string Total { get; set; }
            [XmlElement(ElementName = "relative")]
            public string Relative { get; set; }
            /// <summary>
            /// The inner &lt;quota&gt; element cannot map to a property named Quota, because C#
            /// forbids a member named like its enclosing type, so it is exposed as UserQuota.
            /// </summary>
            [XmlElement(ElementName = "quota")]
            public string UserQuota { get; set; }
        }

        [XmlRoot(ElementName = "groups")]
        public class Groups
        {
            /// <summary>
            /// XmlElement on a list makes each repeated &lt;element&gt; child of &lt;groups&gt; one
            /// string entry, with no extra wrapper element.
            /// </summary>
            [XmlElement(ElementName = "element")]
            public List<string> Element { get; set; }
        }

        [XmlRoot(ElementName = "data")]
        public class Data
        {
            [XmlElement(ElementName = "enabled")]
            public string Enabled { get; set; }
            [XmlElement(ElementName = "id")]
            public string Id { get; set; }
            [XmlElement(ElementName = "storageLocation")]
            public string StorageLocation { get; set; }
            /// <summary>
            /// Kept as raw text; nothing here parses it into a time or a number.
            /// </summary>
            [XmlElement(ElementName = "lastLogin")]
            public string LastLogin { get; set; }
            [XmlElement(ElementName = "backend")]
            public string Backend { get; set; }
            [XmlElement(ElementName = "subadmin")]
            public string Subadmin { get; set; }
            /// <summary>
            /// The outer &lt;quota&gt; element is read into the nested Quota class, whose own child
            /// &lt;quota&gt; becomes UserQuota.
            /// </summary>
            [XmlElement(ElementName = "quota")]
            public Quota Quota { get; set; }
            [XmlElement(ElementName = "email")]
            public string Email { get; set; }
            [XmlElement(ElementName = "displayname")]
            public string Displayname { get; set; }
            [XmlElement(ElementName = "phone")]
            public string Phone { get; set; }
            [XmlElement(ElementName = "address")]
            public string Address { get; set; }
            [XmlElement(ElementName = "website")]
            public string Website { get; set; }
            [XmlElement(ElementName = "twitter")]
            public string Twitter { get; set; }
            [XmlElement(ElementName = "groups")]
            public Groups Groups { get; set; }
            [XmlElement(ElementName = "language")]
            public string Language { get; set; }
            [XmlElement(ElementName = "locale")]
            public string Locale { get; set; }
        }      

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
