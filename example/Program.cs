// The start: does the device's part. It starts the main activity, then reads what the user or the page
// does, one line at a time: back, press, link <url>, console <text>, or a bridge call such as Platform.ShowToast("Hello").
using System;
using System.Diagnostics;
using System.Json;
using System.Linq;
using Android.App;
using Android.Webkit;
using Solranor.Matrix.Android;

static class Program
{
	static void Main()
	{
		Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
		Debug.AutoFlush = true;
		var activity = new MainActivity();
		activity.Start();
		var webView = activity.FindViewById<WebView>(Resource.Id.webView);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split(new[] { ' ' }, 2);
			try
			{
				if (line == "back") activity.OnBackPressed();
				else if (line == "press") AlertDialog.PressButton();
				else if (words[0] == "link") webView.FollowLink(words[1]);
				else if (words[0] == "console") webView.WriteConsole(words[1]);
				else CallBridge(webView, line);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
		}
	}

	// Platform.Method(arguments), the arguments as JSON values.
	static void CallBridge(WebView webView, string call)
	{
		var open = call.IndexOf('(');
		var names = call.Substring(0, open).Split('.');
		var bridge = webView.JavascriptInterfaces[names[0]];
		var method = bridge.GetType().GetMethod(names[1]);
		var arguments = (JsonArray)JsonValue.Parse("[" + call.Substring(open + 1, call.LastIndexOf(')') - open - 1) + "]");
		method.Invoke(bridge, method.GetParameters().Select((p, i) => Convert.ChangeType(arguments[i].JsonType == JsonType.String ? (string)arguments[i] : arguments[i].ToString(), p.ParameterType)).ToArray());
	}
}
