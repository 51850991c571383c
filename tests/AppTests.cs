using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Webkit;
using Solranor.Matrix.Android;
using Xunit;

// The app on the Android stand-in, its screen captured, against the game's server stand-in on a free loopback port.
public class AppTests
{
	static readonly StringWriter screen = new StringWriter();
	/// <summary>
	/// The port is picked when the type is initialised, before the static constructor starts the
	/// server on it.
	/// </summary>
	static readonly int port = FreePort();
	readonly MainActivity activity = new MainActivity();
	readonly WebView webView;
	readonly WebAppInterface platform;
	readonly string launch;

	static AppTests()
	{
		GameServer.Start($"http://127.0.0.1:{port}/", Config.GameSecret);
		Environment.SetEnvironmentVariable("START_URL", $"http://127.0.0.1:{port}/?platform=android");
		Environment.SetEnvironmentVariable("API_URL", $"http://127.0.0.1:{port}");
		Console.SetOut(screen);
		Debug.Listeners.Add(new TextWriterTraceListener(screen));
	}

	public AppTests()
	{
		activity.Start();
		webView = activity.FindViewById<WebView>(Resource.Id.webView);
		platform = (WebAppInterface)webView.JavascriptInterfaces[Config.JSBridgeClass];
		launch = Clear();
	}

	static int FreePort()
	{
		// Port 0 lets the system choose an unused port. Stopping the listener frees that port
		// again, so the server can bind it, or so a test can use it as an address where nothing
		// listens.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var free = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return free;
	}

	/// <summary>
	/// Returns everything printed since the last call and empties the buffer, so the next assertion
	/// sees only newer lines.
	/// </summary>
	static string Clear()
	{
		var text = screen.ToString();
		screen.GetStringBuilder().Clear();
		return text;
	}

	/// <summary>
	/// Polls up to 100 times at 100 ms, about 10 s in all, until a "js: " line appears, so the test
	/// does not depend on when the result is printed. If none appears, whatever was printed is
	/// returned and the assertion fails.
	/// </summary>
	string Register()
	{
		platform.DeviceRegistration();
		for (var i = 0; i < 100 && !screen.ToString().Contains("js: "); i++)
			Thread.Sleep(100);
		return Clear();
	}

	[Fact]
	public void LaunchLoadsTheStartPage()
	{
		Assert.EndsWith($"page: {Config.StartUrl}\nprogress: dismissed\n", launch);
		Assert.Equal(ViewStates.Visible, webView.Visibility);
		Assert.NotNull(platform);
	}

	[Fact]
	public void BackKeyLoadsTheStartPageAgain()
	{
		activity.OnBackPressed();
		Assert.Contains($"page: {Config.StartUrl}\n", Clear());
	}

	[Fact]
	public void LinksOpenInTheWebViewOrTheBrowser()
	{
		webView.FollowLink($"http://127.0.0.1:{port}/rules");
		webView.FollowLink("https://other.example/news");
		webView.FollowLink("market://details?id=1");
		Assert.Equal($"progress: Loading...     \npage: http://127.0.0.1:{port}/rules\nprogress: dismissed\nbrowser: https://other.example/news\n", Clear());
	}

	[Fact]
	public void NoConnectionShowsTheAlertAndRetryLoadsTheStartPage()
	{
		// Nothing listens on this new free port, so the download fails and the error path shows
		// the alert.
		webView.FollowLink($"http://127.0.0.1:{FreePort()}/");
		Assert.EndsWith("progress: dismissed\nalert: No Internet: Please check internet connection settings and press retry button to connect [Retry]\n", Clear());
		Assert.Equal(ViewStates.Gone, webView.Visibility);
		AlertDialog.PressButton();
		Assert.Contains($"page: {Config.StartUrl}\n", Clear());
		Assert.Equal(ViewStates.Visible, webView.Visibility);
	}

	[Fact]
	public void LoaderShowsAndHides()
	{
		platform.ShowLoading("Dealing");
		platform.HideLoading();
		platform.ShowLoading("Dealing");
		platform.InitStore(false);
		Assert.Equal("progress: Dealing\nprogress: dismissed\nprogress: Dealing\n", Clear());
		// InitStore(false) left the loader shown; only true dismisses it.
		platform.InitStore(true);
		Assert.Equal("progress: dismissed\n", Clear());
	}

	[Fact]
	public void ShowToastShowsTheText()
	{
		platform.ShowToast("Hello");
		Assert.Equal("toast: Hello\n", Clear());
	}

	[Fact]
	public void PlayAudioPlaysTheNamedSound()
	{
		var names = new[] { "carddown", "carddown2", "PlayerLoginNotification", "PlayerNotification", "special_card_down" };
		foreach (var name in names.Append("unknown"))
			platform.PlayAudio(name, "mp3");
		Assert.Equal(string.Concat(names.Select(name => $"sound: {name}\nsound: released {name}\n")), Clear());
	}

	[Fact]
	public void PageConsoleGoesToTheDebugOutput()
	{
		webView.WriteConsole("hello");
		Assert.Equal("LOG: hello\n", Clear());
	}

	[Fact]
	public void SaveTokenStoresAndRemovesTheToken()
	{
		var preferences = PreferenceManager.GetDefaultSharedPreferences(activity);
		platform.SaveToken("abc");
		Assert.Equal("abc", preferences.GetString("token", null));
		// An empty token removes the key instead of storing an empty string.
		platform.SaveToken("");
		Assert.Null(preferences.GetString("token", null));
	}

	[Fact]
	public void DeviceRegistrationKeepsTheSavedTokenOrSavesANewOne()
	{
		platform.SaveToken("known");
		Assert.Equal("js: Platform.DeviceRegistrationResult(true, \"known\")\n", Register());
		platform.SaveToken("");
		var issued = Register();
		var sid = PreferenceManager.GetDefaultSharedPreferences(activity).GetString("token", "");
		Assert.NotEmpty(sid);
		Assert.Equal($"js: Platform.DeviceRegistrationResult(true, \"{sid}\")\n", issued);
		Assert.Equal(issued, Register());
		// With both Build fields blank, registration reports false and an empty token. The fields
		// are restored because Build is static and the other tests share it.
		Build.Serial = Build.Id = "";
		Assert.Equal("js: Platform.DeviceRegistrationResult(false, \"\")\n", Register());
		Build.Serial = "STANDIN0001";
		Build.Id = "STANDIN";
	}

	[Fact]
	public async Task ApiClientSendsTheParametersAndReturnsTheJson()
	{
		// The server echoes SID back, so the expected text matches only if the space, +, & and =
		// survive the encoding round trip.
		var parameters = new[] { Pair("DeviceId", "d1"), Pair("GameSecretKey", Config.GameSecret), Pair("SID", "s 1+2&3=4") };
		var expected = "{\"IsSuccess\": true, \"SID\": \"s 1+2&3=4\"}";
		Assert.Equal(expected, await SolranorAPI.GET("User/RegisterDevice", parameters));
		Assert.Equal(expected, SolranorAPI.POST("User/RegisterDevice", parameters));
		Assert.Equal(expected, await SolranorAPI.POSTAsync("User/RegisterDevice", parameters));
		Assert.Equal("Action name not passed to SolranorAPI.GET", (await Assert.ThrowsAsync<Exception>(() => SolranorAPI.GET(""))).Message);
		Assert.Equal("Action name not passed to SolranorAPI.POST", Assert.Throws<Exception>(() => SolranorAPI.POST("")).Message);
	}

	static KeyValuePair<string, object> Pair(string key, object value) => new KeyValuePair<string, object>(key, value);
}
