/*
 * Wraps calls to the game's HTTP API, whose base address comes from Config. Each method prefixes
 * the action with a slash if missing, appends it to the base address and turns the key-value pairs
 * into a form-style string; GET appends that string as a query, while POST and POSTAsync send it
 * as a form-encoded body, blocking or awaitable.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solranor.Matrix.Android
{
	public static class SolranorAPI
    {

		#region Fields
		private static readonly string BaseUrl = Config.ApiUrl;
		#endregion

        /// <summary>
        /// Sends request to SOLRANOR-API with GET HTTP method.
        /// </summary>
        /// <returns>JSON result string</returns>
        /// <param name="action">API action. Ex.: "GetGames"</param>
        /// <param name="parameters">any number of key-value pairs that specifies action parameters</param>
		public static async Task<string> GET(string action, params KeyValuePair<string, object>[] parameters)
        {
			if (string.IsNullOrEmpty(action))
                throw new Exception("Action name not passed to SolranorAPI.GET");
			// For example "User/RegisterDevice" becomes "/User/RegisterDevice" before joining the
			// base address.
			if (!action.StartsWith("/"))
                action = '/' + action;

            var url = BaseUrl + action;
            
			// Values go through ToString and percent-escaping, null values become empty and keys
			// are used as given; pairs (GameID, 12) and (SID, null) give "GameID=12&SID=".
			string request_parameters = parameters == null ? string.Empty : string.Join("&", parameters.Select(x => x.Key + "=" + (x.Value == null ? string.Empty : Uri.EscapeDataString(x.Value.ToString()))));

            if (!string.IsNullOrEmpty(request_parameters)) url += '?' + request_parameters;

			using (var client = new WebClient())
			{
				return await client.DownloadStringTaskAsync(url);
			}
        }

		public static string POST(string action, params KeyValuePair<string, object>[] parameters)
		{
			if (string.IsNullOrEmpty(action))
				throw new Exception("Action name not passed to SolranorAPI.POST");
			if (!action.StartsWith("/"))
				action = '/' + action;
			
			var url = BaseUrl + action;
			
			string request_parameters = parameters == null ? string.Empty : string.Join("&", parameters.Select(x => x.Key + "=" + (x.Value == null ? string.Empty : Uri.EscapeDataString(x.Value.ToString()))));

            using (var client = new WebClient())
			{
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				client.Encoding = Encoding.UTF8;
				// This assignment replaces the JSON content type set above, so the body goes out
				// as UTF-8 form data.
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				// Blocks the calling thread until the server replies; WebClient throws on HTTP
				// error statuses instead of returning a body.
				return client.UploadString(url, request_parameters);
			}
		}

		public static async Task<string> POSTAsync(string action, params KeyValuePair<string, object>[] parameters)
		{
			if (string.IsNullOrEmpty(action))
				throw new Exception("Action name not passed to SolranorAPI.POST");
			if (!action.StartsWith("/"))
				action = '/' + action;
			
			var url = BaseUrl + action;
			
			string request_parameters = parameters == null ? string.Empty : string.Join("&", parameters.Select(x => x.Key + "=" + (x.Value == null ? string.Empty : Uri.EscapeDataString(x.Value.ToString()))));

            using (var client = new WebClient())
			{
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				return await client.UploadStringTaskAsync(url, request_parameters);
			}
		}
	}
}
