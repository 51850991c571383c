// Stand-in for the game's server: a small game page and the API action User/RegisterDevice.
// Arguments: the prefix to listen on (e.g. http://127.0.0.1:5080/) and the game's secret key.
using System;
using System.IO;
using System.Json;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public static class GameServer
{
	public static void Main(string[] args)
	{
		Start(args[0], args[1]);
		Console.WriteLine("listening on " + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}

	public static void Start(string prefix, string secret)
	{
		var listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		new Thread(() => { while (true) Answer(listener.GetContext(), secret); }) { IsBackground = true }.Start();
	}

	static void Answer(HttpListenerContext context, string secret)
	{
		var request = context.Request;
		var query = request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : request.QueryString;
		string text = "<html><body><h1>Card game</h1></body></html>";
		if (request.Url.AbsolutePath == "/User/RegisterDevice")
		{
			var sid = string.IsNullOrEmpty(query["SID"]) ? Guid.NewGuid().ToString("N") : query["SID"];
			var answer = string.IsNullOrEmpty(query["DeviceId"]) ? new JsonObject { { "Error", "DeviceId not passed" } }
				: query["GameSecretKey"] != secret ? new JsonObject { { "Error", "Wrong GameSecretKey" } }
				: new JsonObject { { "IsSuccess", true }, { "SID", sid } };
			text = answer.ToString();
		}
		var bytes = Encoding.UTF8.GetBytes(text);
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}
}
