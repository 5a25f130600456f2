using System.Text;
using Best.HTTP.Request.Upload;

namespace DordaTra.LCC.Network
{
    /// <summary>
    /// A JSON request body: the text is sent as UTF-8 bytes.
    /// </summary>
    public class HttpJSonData : UploadStreamBase
    {
        public HttpJSonData(string json) : base(Encoding.UTF8.GetBytes(json ?? string.Empty))
        {
        }
    }
}
