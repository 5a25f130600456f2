/*
 * Builds Best.HTTP GET and POST requests that report outcomes as ApiResult<T> through one
 * callback. The public overloads prepare the URL query or JSON body and set 30-second timeouts,
 * then delegate to private factories whose handlers map results: no response becomes
 * NetConfig.STATUS_500, status 200, 201 or 204 is deserialized with Newtonsoft.Json, and every
 * other status becomes an otherwise empty result carrying that status as its code. Requests are
 * returned unsent, so the caller must send them.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DordaTra.LCC.Network
{
    public static class NetworkUtility
    {
        /// <summary>
        /// Sets the JSON content type for POST bodies; paramDic is not read here.
        /// </summary>
        private static void Header(HTTPRequest request, Dictionary<string, string> paramDic)
        {
            request.SetHeader("Content-Type", "application/json; charset=utf-8");
        }

        #region HTTP调用
        /// <summary>
        /// Wraps the callback so that it receives exactly one ApiResult&lt;T&gt; per response
        /// handler call, whatever the outcome.
        /// </summary>
        private static HTTPRequest CreateGetHTTPRequest<T>(string url, Action<ApiResult<T>> onRequestFinished)
        {
            return HTTPRequest.CreateGet(url, (req, resp) =>
           {
               // A null response means no HTTP response arrived; it is reported with
               // NetConfig.STATUS_500 so callers can treat it like a server failure.
               if (resp == null)
               {
                   ApiResult<T> serverApiResult = new ApiResult<T>();
                   serverApiResult.code = NetConfig.STATUS_500;
                   onRequestFinished?.Invoke(serverApiResult);
               }
               else
               {
                   Debugger.Log("<color=#54A3EC>http error code:" + resp.StatusCode + "   " + url + "</color>");
                   switch (resp.StatusCode)
                   {
                       case 200:
                       case 201:
                       case 204:
                           {
                               // A 204 or empty body can deserialize to null, so the callback may
                               // receive null here and must check for it. A body that is not JSON
                               // is reported as a server failure (500).
                               ApiResult<T> serverApiResult;
                               try
                               {
                                   serverApiResult = JsonConvert.DeserializeObject<ApiResult<T>>(resp.DataAsText);
                               }
                               catch (JsonException)
                               {
                                   serverApiResult = new ApiResult<T>() { code = NetConfig.STATUS_500 };
                               }
                               Debugger.Log(string.Format("<color=green>logic error code:{0},url:{1}</color>", serverApiResult?.code, url));
                               if (onRequestFinished != null)
                               {
                                   onRequestFinished(serverApiResult);
                               }
                           }
                           break;
                       // The listed codes and any unlisted status share this path: the result
                       // carries the raw HTTP status as its code and a default value for
                       // everything else.
                       case 400:
                       case 401:
                       case 402:
                       case 403:
                       case 404:
                       case 405:
                       case 500:
                       case 501:
                       case 502:
                       case 503:
                       case 504:
                       default:
                           {
                               ApiResult<T> serverApiResult = new ApiResult<T>();
                               serverApiResult.code = resp.StatusCode;
                               onRequestFinished?.Invoke(serverApiResult);
                           }
                           break;
                   }
               }
           });
        }

        /// <summary>
        /// Maps responses the same way as the GET factory; only the HTTP method differs.
        /// </summary>
        private static HTTPRequest CreatePostHTTPRequest<T>(string url, Action<ApiResult<T>> onRequestFinished)
        {
            return HTTPRequest.CreatePost(url, (req, resp) =>
           {
               if (resp == null)
               {
                   ApiResult<T> serverApiResult = new ApiResult<T>();
                   serverApiResult.code = NetConfig.STATUS_500;
                   onRequestFinished?.Invoke(serverApiResult);
               }
               else
               {
                   Debugger.Log("<color=#54A3EC>http error code:" + resp.StatusCode + "   " + url + "</color>");
                   switch (resp.StatusCode)
                   {
                       case 200:
                       case 201:
                       case 204:
                           {
                               // The callback may receive null here when the success body is
                               // empty. A body that is not JSON is reported as a server failure (500).
                               ApiResult<T> serverApiResult;
                               try
                               {
                                   serverApiResult = JsonConvert.DeserializeObject<ApiResult<T>>(resp.DataAsText);
                               }
                               catch (JsonException)
                               {
                                   serverApiResult = new ApiResult<T>() { code = NetConfig.STATUS_500 };
                               }
                               Debugger.Log(string.Format("<color=green>logic error code:{0},url:{1}</color>", serverApiResult?.code, url));
                               if (onRequestFinished != null)
                               {
                                   onRequestFinished(serverApiResult);
                               }
                           }
                           break;
                       case 400:
                       case 401:
                       case 402:
                       case 403:
                       case 404:
                       case 405:
                       case 500:
                       case 501:
                       case 502:
                       case 503:
                       case 504:
                       default:
                           {
                               ApiResult<T> serverApiResult = new ApiResult<T>();
                               serverApiResult.code = resp.StatusCode;
                               onRequestFinished?.Invoke(serverApiResult);
                           }
                           break;
                   }
               }
           });
        }

        public static HTTPRequest CreateGetHTTPRequest<T>(Action<ApiResult<T>> onRequestFinished, string api, Dictionary<string, string> paramDic = null)
        {
            // Keys and values are URL-escaped, so values containing & = ? or spaces stay one
            // parameter.
            if (paramDic != null && paramDic.Count > 0)
            {
                // Example: {"page": "1", "q": "a b"} gives "?page=1&q=a%20b"; the pairs follow the
                // dictionary's enumeration order, and a null value becomes an empty one.
                StringBuilder sb = new StringBuilder();
                sb.Append("?");
                foreach (KeyValuePair<string, string> info in paramDic)
                {
                    sb.Append(Uri.EscapeDataString(info.Key) + "=" + Uri.EscapeDataString(info.Value ?? ""));
                    sb.Append("&");
                }
                // Drops the trailing "&" left by the loop, which always runs at least once here
                // because Count is above zero.
                sb.Remove(sb.Length - 1, 1);
                Debugger.Log(api + "----param:" + sb.ToString());
                api = api + sb.ToString();
            }
            HTTPRequest request = CreateGetHTTPRequest<T>(api, onRequestFinished);
            // One 30-second span covers both connecting and the whole request.
            TimeSpan ts = TimeSpan.FromSeconds(30);
            request.TimeoutSettings.ConnectTimeout = ts;
            request.TimeoutSettings.Timeout = ts;
            Debugger.Log(api ?? "");
            return request;
        }

        /// <summary>
        /// paramDic is sent as a JSON object of string pairs: {"name": "a"} becomes {"name":"a"}. A
        /// null paramDic sends no body, while an empty one sends "{}".
        /// </summary>
        public static HTTPRequest CreatePostHTTPRequest<T>(Action<ApiResult<T>> onRequestFinished, string api, Dictionary<string, string> paramDic = null)
        {
            HTTPRequest request = CreatePostHTTPRequest<T>(api, onRequestFinished);
            // The content type is set before the body is attached.
            Header(request, paramDic);
            TimeSpan ts = TimeSpan.FromSeconds(30);
            request.TimeoutSettings.ConnectTimeout = ts;
            request.TimeoutSettings.Timeout = ts;
            Debugger.Log(api ?? "");

            if (paramDic != null)
            {
                string jsonStr = JsonConvert.SerializeObject(paramDic);
                Debugger.Log(api + "----json:" + jsonStr);
                // The serialized text becomes the request's upload stream through HttpJSonData.
                request.UploadSettings.UploadStream = new HttpJSonData(jsonStr);
            }
            return request;
        }
        #endregion
    }
}
