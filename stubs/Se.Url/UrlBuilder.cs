// Stand-in for the Se.Url library, which no registry here serves: the URL builder the add-in calls,
// handing on to Flurl.
using Flurl;

namespace Se.Url
{
    public class UrlBuilder
    {
        private readonly Flurl.Url url;

        public UrlBuilder(string baseUrl) => url = new Flurl.Url(baseUrl);

        public UrlBuilder SetQueryParam(string name, object value)
        {
            url.SetQueryParam(name, value);
            return this;
        }

        public override string ToString() => url.ToString();
    }
}
