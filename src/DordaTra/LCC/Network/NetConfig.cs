/*
 * Holds HTTP status code constants and the base server address, and builds each API endpoint URL
 * from HttpServer every time it is read.
 */
namespace DordaTra.LCC.Network
{
    public static class NetConfig
    {
        public const int STATUS_200 = 200;
        public const int STATUS_400 = 400;
        public const int STATUS_404 = 404;
        public const int STATUS_410 = 410;
        public const int STATUS_420 = 420;
        public const int STATUS_500 = 500;

        private static string _httpServer = "http://127.0.0.1:12999";

        public static string HttpServer
        {
            get { return _httpServer; }
            set { _httpServer = value; }
        }

        /// <summary>
        /// The URL is joined on each read and nothing is cached, so setting HttpServer changes
        /// every endpoint returned afterwards.
        /// </summary>
        public static string PUBLISH { get { return HttpServer + "/api/v1/editor/publish"; } }

        public static string PUBLISH_PROGRESS { get { return HttpServer + "/api/v1/editor/publish/progress"; } }

        public static string PUBLISH_SERVERNAME { get { return HttpServer + "/api/v1/editor/server/name"; } }

        public static string PUBLISH_INTERRUPT { get { return HttpServer + "/api/v1/editor/publish/stop"; } }

        public static string GENERATE_GUID { get { return HttpServer + "/api/v1/editor/gen/guid"; } }
    }
}
