/*
 * Holds a name/value pair that the download and raw upload code send as a URL-encoded HTTP header,
 * and that the multipart upload sends as a form field.
 */
namespace Aras.Utils
{
    public class HeaderClientData : IClientData
    {
        private string value;
        private string name;
        public HeaderClientData(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
        public string Value
        {
            get { return value; }
        }
        public string Name
        {
            get { return name; }
        }
    }
}
