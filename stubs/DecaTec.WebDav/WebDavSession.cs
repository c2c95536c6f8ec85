// Stand-in for the DecaTec.WebDav library, which no registry here serves: a small WebDAV client over
// HttpClient with only the members the add-in and the desktop client call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DecaTec.WebDav
{
    public class WebDavSession : IDisposable
    {
        private static readonly XNamespace Dav = "DAV:";
        private readonly HttpClient client;
        private readonly Uri baseUri;

        public WebDavSession(string baseUrl, HttpMessageHandler httpMessageHandler, bool disposeHandler)
            : this(new Uri(baseUrl), httpMessageHandler, disposeHandler)
        {
        }

        public WebDavSession(Uri baseUri, HttpMessageHandler httpMessageHandler, bool disposeHandler)
        {
            this.baseUri = baseUri;
            client = new HttpClient(httpMessageHandler, disposeHandler);
        }

        public TimeSpan Timeout { get => client.Timeout; set => client.Timeout = value; }

        public HttpRequestHeaders DefaultRequestHeaders => client.DefaultRequestHeaders;

        private Uri Resolve(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri absolute) && absolute.Scheme.StartsWith("http")) return absolute;
            return new Uri(baseUri.ToString().TrimEnd('/') + "/" + url.TrimStart('/'));
        }

        private Task<HttpResponseMessage> SendAsync(string method, Uri uri, HttpContent content = null, string depth = null, Uri destination = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), uri) { Content = content };
            if (depth != null) request.Headers.Add("Depth", depth);
            if (destination != null)
            {
                request.Headers.Add("Destination", destination.AbsoluteUri);
                request.Headers.Add("Overwrite", "T");
            }
            return client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        }

        private async Task<bool> Succeeds(string method, Uri uri, Uri destination = null)
        {
            using (var response = await SendAsync(method, uri, destination: destination))
                return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// PROPFIND with Depth 1: the folder's children with their properties (the folder itself left out).
        /// </summary>
        public async Task<IList<WebDavSessionItem>> ListAsync(string url, WebDavArtifacts.PropFind propFind, UriKind uriKind = UriKind.RelativeOrAbsolute)
        {
            Uri uri = Resolve(url);
            var content = new StringContent(propFind.ToString(), Encoding.UTF8, "application/xml");
            using (var response = await SendAsync("PROPFIND", uri, content, "1"))
            {
                response.EnsureSuccessStatusCode();
                var document = XDocument.Parse(await response.Content.ReadAsStringAsync());
                string self = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
                return document.Root.Elements(Dav + "response")
                    .Select(r => ToItem(uri, r))
                    .Where(item => Uri.UnescapeDataString(item.Uri.AbsolutePath).TrimEnd('/') != self)
                    .ToList();
            }
        }

        private static WebDavSessionItem ToItem(Uri requestUri, XElement response)
        {
            var uri = new Uri(requestUri, response.Element(Dav + "href").Value);
            var props = response.Elements(Dav + "propstat")
                .Where(p => (p.Element(Dav + "status")?.Value ?? " 200 ").Contains(" 200 "))
                .SelectMany(p => p.Element(Dav + "prop").Elements()).ToList();
            string Value(string name) => props.FirstOrDefault(p => p.Name == Dav + name)?.Value;
            long? Long(string name) => long.TryParse(Value(name), out long v) ? v : (long?)null;
            DateTime? Date(string name) => DateTime.TryParse(Value(name), out DateTime v) ? v : (DateTime?)null;
            var resourceType = props.FirstOrDefault(p => p.Name == Dav + "resourcetype");
            var item = new WebDavSessionItem
            {
                Uri = uri,
                Name = Value("displayname") ?? Uri.UnescapeDataString(uri.AbsolutePath.TrimEnd('/').Split('/').Last()),
                IsFolder = resourceType == null ? (bool?)null : resourceType.Element(Dav + "collection") != null,
                ContentType = Value("getcontenttype"),
                ContentLength = Long("getcontentlength"),
                CreationDate = Date("creationdate"),
                LastModified = Date("getlastmodified"),
                ETag = Value("getetag"),
                QuotaAvailableBytes = Long("quota-available-bytes"),
                QuotaUsedBytes = Long("quota-used-bytes"),
            };
            foreach (var prop in props.Where(p => p.Name.Namespace != Dav))
                item.AdditionalProperties.Load(prop.Name, prop.Value);
            return item;
        }

        public async Task<bool> ExistsAsync(string url)
        {
            using (var response = await SendAsync("PROPFIND", Resolve(url), new StringContent(WebDavArtifacts.PropFind.CreatePropFindAllProp().ToString(), Encoding.UTF8, "application/xml"), "0"))
                return response.IsSuccessStatusCode;
        }

        public Task<bool> CreateDirectoryAsync(string url) => Succeeds("MKCOL", Resolve(url));

        public Task<bool> DeleteAsync(string url) => Succeeds("DELETE", Resolve(url));

        public Task<bool> CopyAsync(string sourceUrl, string destinationUrl) => Succeeds("COPY", Resolve(sourceUrl), Resolve(destinationUrl));

        public Task<bool> MoveAsync(string sourceUrl, string destinationUrl) => Succeeds("MOVE", Resolve(sourceUrl), Resolve(destinationUrl));

        /// <summary>
        /// PROPPATCH of the additional properties changed since the item was listed.
        /// </summary>
        public async Task<bool> UpdateItemAsync(WebDavSessionItem item)
        {
            var changed = item.AdditionalProperties.Changed().ToList();
            if (changed.Count == 0) return true;
            var body = new XDocument(new XElement(Dav + "propertyupdate",
                new XElement(Dav + "set", new XElement(Dav + "prop", changed.Select(p => new XElement(p.Key, p.Value))))));
            using (var response = await SendAsync("PROPPATCH", item.Uri, new StringContent(body.ToString(), Encoding.UTF8, "application/xml")))
            {
                if (!response.IsSuccessStatusCode) return false;
                item.AdditionalProperties.Accept();
                return true;
            }
        }

        public async Task<bool> UploadFileWithProgressAsync(string url, Stream stream, string contentType, IProgress<WebDavProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            var content = new ProgressContent(stream, progress);
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType ?? "application/octet-stream");
            var request = new HttpRequestMessage(HttpMethod.Put, Resolve(url)) { Content = content };
            using (var response = await client.SendAsync(request, cancellationToken))
                return response.IsSuccessStatusCode;
        }

        public async Task<bool> DownloadFileWithProgressAsync(string url, Stream localStream, IProgress<WebDavProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var response = await client.GetAsync(Resolve(url), HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                if (!response.IsSuccessStatusCode) return false;
                long total = response.Content.Headers.ContentLength ?? 0;
                using (var remote = await response.Content.ReadAsStreamAsync())
                    await Copy(remote, localStream, total, progress, cancellationToken);
                return true;
            }
        }

        internal static async Task Copy(Stream source, Stream target, long total, IProgress<WebDavProgress> progress, CancellationToken cancellationToken)
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                await target.WriteAsync(buffer, 0, read, cancellationToken);
                done += read;
                progress?.Report(new WebDavProgress(done, total));
            }
            if (done == 0) progress?.Report(new WebDavProgress(0, total));
        }

        private class ProgressContent : HttpContent
        {
            private readonly Stream stream;
            private readonly IProgress<WebDavProgress> progress;
            private readonly long start;

            public ProgressContent(Stream stream, IProgress<WebDavProgress> progress)
            {
                this.stream = stream;
                this.progress = progress;
                start = stream.Position;
            }

            /// <summary>Sent again from the start when the server asks for credentials first.</summary>
            protected override Task SerializeToStreamAsync(Stream target, TransportContext context)
            {
                stream.Position = start;
                return Copy(stream, target, stream.Length - start, progress, CancellationToken.None);
            }

            protected override bool TryComputeLength(out long length)
            {
                length = stream.Length - start;
                return true;
            }
        }

        public void Dispose() => client.Dispose();
    }
}
