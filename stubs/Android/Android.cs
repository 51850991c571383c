// Stand-in for the Android device and its API (Mono.Android): only what the app calls, so that it runs
// on this machine. Its screen is the console: each thing a person would see prints one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Java.Lang { public class Object { } }
namespace Java.Interop { public class ExportAttribute : Attribute { } }
namespace Android.Telephony { public class TelephonyManager { } }
namespace Android.Content.PM { public enum ScreenOrientation { SensorLandscape } }
namespace Android.Graphics { public class Bitmap { } }
namespace Android.Views
{
	public enum ViewStates { Visible, Gone }
	public class View { public ViewStates Visibility { get; set; } }
}
namespace Android.Net
{
	public class Uri
	{
		string text;
		public static Uri Parse(string s) => new Uri { text = s };
		public override string ToString() => text;
	}
}

namespace Android.OS
{
	public class Bundle { }
	public static class Build
	{
		public static string Serial = "STANDIN0001", Id = "STANDIN", Product = "standin", Model = "Stand-in device";
		public static class VERSION { public static string Sdk = "28", Release = "9"; }
	}
}

namespace Android.Content
{
	public class ActivityNotFoundException : Exception { }
	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public readonly string Action;
		public readonly Android.Net.Uri Data;
		public Intent(string action, Android.Net.Uri data) { Action = action; Data = data; }
	}
	public class Context
	{
		// The app's resource ids, found by name in its Resource class, and its files, copied beside it.
		internal string ResourceName(string kind, int id) => GetType().Assembly.GetTypes().First(t => t.FullName.EndsWith(".Resource+" + kind)).GetFields().First(f => (int)f.GetValue(null) == id).Name;
		internal static string ResourcePath(params string[] parts) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", Path.Combine(parts));

		public void StartActivity(Intent intent)
		{
			var url = intent.Data.ToString();
			if (intent.Action != Intent.ActionView || !(url.StartsWith("http://") || url.StartsWith("https://")))
				throw new ActivityNotFoundException();
			Console.WriteLine("browser: " + url);
		}
	}
}

namespace Android.App
{
	public class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher;
		public ScreenOrientation ScreenOrientation;
	}

	public class Activity : Context
	{
		Dictionary<string, View> views = new Dictionary<string, View>();
		/// <summary>Host-side: the device starts the activity.</summary>
		public void Start() => OnCreate(null);
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual void OnBackPressed() { }
		/// <summary>
		/// Runs the action at once on the calling thread; Android posts it to the UI thread's queue
		/// when it is called from another thread.
		/// </summary>
		public void RunOnUiThread(Action action) => action();
		public T FindViewById<T>(int id) where T : View => views.TryGetValue(ResourceName("Id", id), out var view) ? (T)view : null;

		public void SetContentView(int layoutResID)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var layout = XDocument.Load(ResourcePath("layout", ResourceName("Layout", layoutResID) + ".axml"));
			views = layout.Descendants().Where(e => e.Attribute(android + "id") != null).ToDictionary(
				e => e.Attribute(android + "id").Value.Split('/').Last(),
				e => (View)Activator.CreateInstance(typeof(View).Assembly.GetTypes().First(t => t.Name == e.Name.LocalName)));
		}
	}

	public class ProgressDialog
	{
		string message;
		bool showing;
		public static ProgressDialog Show(Context context, string title, string message)
		{
			var dialog = new ProgressDialog();
			dialog.SetMessage(message);
			dialog.Show();
			return dialog;
		}
		public void SetIcon(int resId) { }
		public void SetMessage(string text) => message = text;
		public void Show() { showing = true; Console.WriteLine("progress: " + message); }
		public void Dismiss() { if (showing) Console.WriteLine("progress: dismissed"); showing = false; }
	}

	public class AlertDialog
	{
		static Action pressButton;
		/// <summary>Host-side: the user presses the button of the alert on screen.</summary>
		public static void PressButton() { var press = pressButton; pressButton = null; press?.Invoke(); }

		public class Builder
		{
			string title, message, button;
			EventHandler handler;
			public Builder(Context context) { }
			public Builder SetTitle(string text) { title = text; return this; }
			public Builder SetMessage(string text) { message = text; return this; }
			public Builder SetPositiveButton(string text, EventHandler clicked) { button = text; handler = clicked; return this; }
			public void Show()
			{
				Console.WriteLine($"alert: {title}: {message} [{button}]");
				pressButton = () => handler(this, EventArgs.Empty);
			}
		}
	}
}

namespace Android.Widget
{
	public enum ToastLength { Short }
	public class Toast
	{
		string text;
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
		public void Show() => Console.WriteLine("toast: " + text);
	}
}

namespace Android.Media
{
	public class MediaPlayer
	{
		string name;
		public static MediaPlayer Create(Context context, int resid)
		{
			var name = context.ResourceName("Raw", resid);
			return Directory.GetFiles(Context.ResourcePath("raw"), name + ".*").Any() ? new MediaPlayer { name = name } : null;
		}
		public event EventHandler Completion;
		public void SetVolume(float left, float right) { }
		// The sounds are silent placeholders: each ends as soon as it starts.
		public void Start() { Console.WriteLine("sound: " + name); Completion?.Invoke(this, EventArgs.Empty); }
		public void Release() => Console.WriteLine("sound: released " + name);
	}
}

namespace Android.Preferences
{
	public class SharedPreferences
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		public string GetString(string key, string defValue) => values.TryGetValue(key, out var value) ? value : defValue;
		/// <summary>
		/// Edit returns the same object, so each put takes effect at once. On Android, changes wait
		/// for Commit or Apply, and Commit writes them to storage. Here Commit only returns true,
		/// and the values live in memory.
		/// </summary>
		public SharedPreferences Edit() => this;
		public void PutString(string key, string value) => values[key] = value;
		public void Remove(string key) => values.Remove(key);
		public bool Commit() => true;
	}
	public static class PreferenceManager
	{
		static readonly SharedPreferences preferences = new SharedPreferences();
		public static SharedPreferences GetDefaultSharedPreferences(Context context) => preferences;
	}
}

namespace Android.Webkit
{
	public class JavascriptInterfaceAttribute : Attribute { }
	public enum ClientError { Connect }
	public class WebSettings { public bool JavaScriptEnabled, DomStorageEnabled, UseWideViewPort, LoadWithOverviewMode; }

	public class WebViewClient
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
	}

	public class ConsoleMessage
	{
		/// <summary>
		/// The level is always "LOG" here, while Android reports the level the page used.
		/// </summary>
		public class MessageLevel { public string Name() => "LOG"; }
		readonly string message;
		public ConsoleMessage(string message) { this.message = message; }
		public MessageLevel InvokeMessageLevel() => new MessageLevel();
		public string Message() => message;
	}

	public class WebChromeClient { public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false; }

	public class WebView : View
	{
		WebViewClient client = new WebViewClient();
		WebChromeClient chromeClient = new WebChromeClient();
		/// <summary>Host-side: the objects the page reaches by name.</summary>
		public readonly Dictionary<string, Java.Lang.Object> JavascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
		public WebSettings Settings { get; } = new WebSettings();
		public void SetWebViewClient(WebViewClient c) => client = c;
		public void SetWebChromeClient(WebChromeClient c) => chromeClient = c;
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;
		/// <summary>
		/// Only prints the script: nothing runs and the callback is never called. On Android the
		/// script runs in the page and the result reaches the callback asynchronously.
		/// </summary>
		public void EvaluateJavascript(string script, object resultCallback) => Console.WriteLine("js: " + script);

		/// <summary>
		/// Loads synchronously, running every callback before it returns. On Android, LoadUrl
		/// returns at once and the client hears of the load later.
		/// </summary>
		public void LoadUrl(string url)
		{
			client.OnPageStarted(this, url, null);
			try
			{
				new WebClient().DownloadString(url);
				Console.WriteLine("page: " + url);
			}
			catch (WebException e)
			{
				client.OnReceivedError(this, ClientError.Connect, e.Message, url);
			}
			client.OnPageFinished(this, url);
		}

		/// <summary>Host-side: the page follows a link.</summary>
		public void FollowLink(string url) { if (!client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url); }
		/// <summary>Host-side: the page writes to its console.</summary>
		public void WriteConsole(string text) => chromeClient.OnConsoleMessage(new ConsoleMessage(text));
	}
}
