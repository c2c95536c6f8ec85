// Stand-in for the DecaTec.WebDav library (see WebDavSession.cs): one listed resource and its properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DecaTec.WebDav
{
    public class WebDavSessionItem
    {
        public Uri Uri { get; set; }
        public string Name { get; set; }
        public bool? IsFolder { get; set; }
        public string ContentType { get; set; }
        public long? ContentLength { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? LastModified { get; set; }
        public string ETag { get; set; }
        public long? QuotaAvailableBytes { get; set; }
        public long? QuotaUsedBytes { get; set; }
        public AdditionalWebDavProperties AdditionalProperties { get; } = new AdditionalWebDavProperties();
    }

    /// <summary>
    /// Properties outside the DAV: namespace, read by their namespaced name or by a bare local name.
    /// </summary>
    public class AdditionalWebDavProperties
    {
        private readonly Dictionary<XName, string> values = new Dictionary<XName, string>();
        private readonly Dictionary<XName, string> loaded = new Dictionary<XName, string>();

        public bool ContainsKey(XName key) => values.ContainsKey(key);

        public string this[XName key]
        {
            get => values.TryGetValue(key, out string value) ? value : null;
            set => values[key] = value;
        }

        public string this[string localName]
        {
            get => this[Find(localName)];
            set => values[Find(localName)] = value;
        }

        private XName Find(string localName) =>
            values.Keys.FirstOrDefault(k => k.LocalName == localName) ?? XName.Get(localName, "http://owncloud.org/ns");

        internal void Load(XName key, string value)
        {
            values[key] = value;
            loaded[key] = value;
        }

        internal IEnumerable<KeyValuePair<XName, string>> Changed() =>
            values.Where(p => !loaded.TryGetValue(p.Key, out string old) || old != p.Value);

        internal void Accept()
        {
            foreach (var pair in values) loaded[pair.Key] = pair.Value;
        }
    }

    public class WebDavProgress
    {
        public WebDavProgress(long bytes, long totalBytes)
        {
            Bytes = bytes;
            TotalBytes = totalBytes;
        }

        public long Bytes { get; }
        public long TotalBytes { get; }
    }
}

namespace DecaTec.WebDav
{
    public static class WebDavArtifacts
    {
        public class PropFind
        {
            private readonly XDocument document;

            private PropFind(XDocument document) => this.document = document;

            public static PropFind CreatePropFindAllProp() =>
                new PropFind(new XDocument(new XElement(XName.Get("propfind", "DAV:"), new XElement(XName.Get("allprop", "DAV:")))));

            public override string ToString() => document.ToString();
        }
    }
}

namespace DecaTec.WebDav.Tools
{
    public static class UriHelper
    {
        public static Uri CombineUri(Uri baseUri, Uri relativeUri) => new Uri(baseUri, relativeUri);
    }
}
