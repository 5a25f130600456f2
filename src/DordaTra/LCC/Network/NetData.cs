/*
 * Defines the shapes of API replies: ApiResult<T> carries a code, a message and a typed data
 * payload, ApiResultNull serves as an empty payload type, and the other classes are payloads.
 */
namespace DordaTra.LCC.Network
{
    public class ApiResult<T>
    {
        public int code;
        public string msg;
        public T data;

        public override string ToString()
        {
            return string.Format("[code:{0},msg:{1},data:{2}]", code, msg, data);
        }
    }

    public class ApiResultNull
    {

    }
    
    public class GUIDData
    {
        public string guid;
    }

    public class PublishData
    {
        public string publishId;
    }

    public class PublishProgressData
    {
        public string progress;
        public string speed;
        public string publishUrl;

        /// <summary>
        /// Progress is compared as a string, so only "100" counts as success and only "-1" as
        /// failure; "99" or "100.0" is neither.
        /// </summary>
        public bool IsSuccess { get { return progress == "100"; } }
        public bool IsFail { get { return progress == "-1"; } }
    }

    public class PublishServerName
    {
        public string name;
    }
}
