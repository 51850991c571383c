/*
 * Hosts the game page in a full-screen landscape WebView and links it to native features. A single
 * loading dialog is shared by the page client, which shows it during loads and replaces it with a
 * retry prompt on errors, and by the JavaScript bridge, through which the page shows or hides it,
 * plays sounds, stores a session token and registers the device. Registration posts device details
 * to the API and reports back by calling a function on the same bridge object.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Telephony;
using Android.Views; 
using Android.Widget;
using Android.Webkit;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Preferences;
using System.Collections.Generic;
using Java.Interop;
using System.Linq;
using System.Json;
using System.Text;

namespace Solranor.Matrix.Android
{
	[Activity (Label = "Online Joker", MainLauncher = true, Icon = "@mipmap/icon", Theme="@android:style/Theme.NoTitleBar.Fullscreen", ScreenOrientation = ScreenOrientation.SensorLandscape)]
	public class MainActivity : Activity
	{
		 ProgressDialog dialog;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// OnCreate already runs on the UI thread, so this action runs at once and dialog is
			// set before the clients below receive it; it is dismissed right away so it only
			// appears once a page starts loading.
			RunOnUiThread (() => {
				dialog = ProgressDialog.Show(this, "Solranor", "Hello");
				dialog.SetIcon(0);
				dialog.Dismiss();
			});
			SetContentView(Resource.Layout.Main);

            WebView webView = FindViewById<WebView>(Resource.Id.webView);
            WebSettings settings = webView.Settings;

            settings.JavaScriptEnabled = true;
            settings.DomStorageEnabled = true;
			settings.UseWideViewPort = true;
			settings.LoadWithOverviewMode = true;

			webView.SetWebViewClient(new MyWebViewClient(this, dialog));
            
            webView.SetWebChromeClient(new MyWebChromeClient());
            // The bridge is added before LoadUrl so the first page can already call it under the
            // name in Config.JSBridgeClass.
            webView.AddJavascriptInterface(new WebAppInterface(this, webView, dialog), Config.JSBridgeClass);
	
	        webView.LoadUrl(Config.StartUrl);
		}
		
		/// <summary>
		/// Back never leaves the activity or walks history; it reloads the start page.
		/// </summary>
		public override void OnBackPressed()
		{
            WebView webView = FindViewById<WebView>(Resource.Id.webView);
            webView.LoadUrl(Config.StartUrl);
		}
	}

	public class MyWebViewClient : WebViewClient
	{
		Context context;
		ProgressDialog dialog;
        /// <summary>
        /// Set by OnReceivedError and cleared at each page start, so OnPageFinished knows whether
        /// to reveal the view.
        /// </summary>
        bool isError = false;

		public MyWebViewClient(Context c, ProgressDialog d)
        {
        	context = c;
        	dialog = d;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
        	// Links to the start page's host load in place; returning true stops the WebView's own
        	// handling because LoadUrl was already called.
        	if (IsGameUrl(url))
        	{
        		view.LoadUrl(url);
        		return true;
        	}

        	// Any other link is offered to the system; if no app handles it, it is dropped, and
        	// true keeps the WebView from loading it either way.
        	try
        	{
        		var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
        		context.StartActivity(intent);
        	}
        	catch (ActivityNotFoundException)
        	{
        	}
        	return true;
        }

        /// <summary>
        /// Hosts compare case-insensitively, so the start host in capitals over https matches,
        /// while a non-http scheme, a different host, or a relative or unparsable URL does not.
        /// </summary>
        private static bool IsGameUrl(string url)
        {
        	Uri target, start;
        	if (!Uri.TryCreate(url, UriKind.Absolute, out target) || !Uri.TryCreate(Config.StartUrl, UriKind.Absolute, out start))
        		return false;
        	return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
        		&& string.Equals(target.Host, start.Host, StringComparison.OrdinalIgnoreCase);
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        	base.OnPageStarted(view, url, favicon);
        	// The page stays hidden while loading so only the dialog shows.
        	view.Visibility = ViewStates.Gone;
        	isError = false;
        	dialog.SetMessage("Loading...     ");
            dialog.Show();
        }

        public override void OnPageFinished(WebView view, string url)
        {
        	base.OnPageFinished(view, url);
            // If an error was reported during this load, the view stays hidden behind the retry
            // prompt.
            if (isError) return;

        	view.Visibility = ViewStates.Visible;
            dialog.Dismiss();
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        	base.OnReceivedError(view, errorCode, description, failingUrl);
        	dialog.Dismiss();
        	view.Visibility = ViewStates.Gone;
        	isError = true;
        	// Retry reloads the start page rather than failingUrl, and that load passes through
        	// OnPageStarted, which clears the flag and shows the dialog again.
        	new AlertDialog.Builder(context).SetPositiveButton("Retry", (s, e) =>
											{
												view.LoadUrl(Config.StartUrl);
											}
										    )
											.SetTitle("No Internet")
											.SetMessage("Please check internet connection settings and press retry button to connect")
										    .Show();
        }
	}

	public class MyWebChromeClient : WebChromeClient
    {
        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            // Logs page console output as "level: message" before deferring to the base class.
            Debug.WriteLine(String.Format ("{0}: {1}", consoleMessage.InvokeMessageLevel().Name(), consoleMessage.Message()));
            return base.OnConsoleMessage(consoleMessage);
        }
    }

    /// <summary>
    /// Methods marked Export and JavascriptInterface are callable from page scripts; ShowLoading
    /// and DeviceRegistration post their UI work with RunOnUiThread.
    /// </summary>
    public class WebAppInterface : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly WebView webView;
        private readonly ProgressDialog dialog;

        public WebAppInterface(Activity a, WebView w, ProgressDialog d)
        {
            activity = a;
            webView = w;
            dialog = d;
        }
        
        [Export]
        [JavascriptInterface]
        public void ShowToast(string toast)
        {
            Toast.MakeText(activity, toast, ToastLength.Short).Show();
        }

        [Export]
        [JavascriptInterface]
        public void PlayAudio(string name, string ext)
        {
            // Only these five names map to raw sounds; any other name plays nothing.
            int? soundResourceId = null;
            switch (name)
            {
                case "carddown":
                    soundResourceId = Resource.Raw.carddown;
                    break;
                case "carddown2":
                    soundResourceId = Resource.Raw.carddown2;
                    break;
                case "PlayerLoginNotification":
                    soundResourceId = Resource.Raw.PlayerLoginNotification;
                    break;
                case "PlayerNotification":
                    soundResourceId = Resource.Raw.PlayerNotification;
                    break;
                case "special_card_down":
                    soundResourceId = Resource.Raw.special_card_down;
                    break;
            }
            if (!soundResourceId.HasValue)
                return;
            
            var player = MediaPlayer.Create(activity, soundResourceId.Value);
            player.SetVolume(1.0f, 1.0f);
            // Each call gets its own player, released when playback ends, so overlapping sounds do
            // not share one.
            player.Completion += (sender, e) => player.Release();
            player.Start();
        }

        [Export]
        [JavascriptInterface]
        public void InitStore(bool hideLoader)
        {
            if (hideLoader)
                HideLoading();
        }

        [Export]
        [JavascriptInterface]
        public void BuyItem(string productId)
        {
        }

        [Export]
        [JavascriptInterface]
        public void InitGameCenter()
        {

        }

        [Export]
        [JavascriptInterface]
        public void SubmitScore(int score)
        {

        }


        [Export]
        [JavascriptInterface]
        public void CheckInternetConnection()
        {

        }

        [Export]
        [JavascriptInterface]
        public void ShowLoading(string title)
        {
            // A dialog already showing is dismissed before the new message is set and shown.
            this.activity.RunOnUiThread(() => {
                HideLoading();
                this.dialog.SetMessage(title);
                this.dialog.Show();
            });
        }

        [Export]
        [JavascriptInterface]
        public void HideLoading()
        {
            if (this.dialog != null)
                this.dialog.Dismiss();
        }

        [Export]
        [JavascriptInterface]
        public void SaveToken(string token)
        {
            // A null or empty token removes the stored value; Commit writes synchronously so a
            // later DeviceRegistration reads the new value.
            var settings = PreferenceManager.GetDefaultSharedPreferences(activity);
            var e = settings.Edit();
            if (!string.IsNullOrEmpty(token))
                e.PutString("token", token);
            else
                e.Remove("token");
            e.Commit();
        }

        [Export]
        [JavascriptInterface]
        public async void DeviceRegistration()
        {
            try
            {
                // Uses the hardware serial when non-empty, otherwise the build ID.
                var deviceId = !string.IsNullOrEmpty(Build.Serial) ? Build.Serial : Build.Id;
            
                var settings = PreferenceManager.GetDefaultSharedPreferences(activity);

                var arguments = new Dictionary<string, object>();
                arguments.Add("GameID", Config.GameID);
                // Sends the token stored by SaveToken, or an empty string when none is stored.
                arguments.Add("SID", settings.GetString("token", string.Empty));
                arguments.Add("GameSecretKey", Config.GameSecret);
                arguments.Add("DeviceId", deviceId);
                arguments.Add("DeviceModel", Build.Product);
                arguments.Add("DeviceName", Build.Model);
                arguments.Add("OSName", Build.VERSION.Sdk);
                arguments.Add("OSVersion", Build.VERSION.Release);

                var result = await SolranorAPI.POSTAsync("/User/RegisterDevice", arguments.ToArray());
                // An empty reply, an Error field, or a network or parse exception all end in the
                // catch block, which reports false with an empty token.
                if (string.IsNullOrEmpty(result))
                    throw new Exception("Device Registration failed. Please try again");
            
                var rj = JsonValue.Parse(result);
                var isSuccess = false;

                if (rj.ContainsKey("Error"))
                    throw new Exception((string)rj["Error"]);

                // A reply without IsSuccess counts as failure; on success the returned SID
                // replaces the stored token.
                if (rj.ContainsKey("IsSuccess"))
                    isSuccess = (bool)rj["IsSuccess"];

                var token = string.Empty;
                if (isSuccess)
                {
                    token = (string)rj["SID"];
                    SaveToken(token);
                }

                // With the bridge named Platform, success calls
                // Platform.DeviceRegistrationResult(true, "<SID>") in the page, and failure passes
                // false with an empty string.
                var js = string.Format("{0}.DeviceRegistrationResult({1}, \"{2}\")",
                                       Config.JSBridgeClass, isSuccess ? "true" : "false", token);
                // EvaluateJavascript is posted to the UI thread, as the WebView requires.
                this.activity.RunOnUiThread(() => this.webView.EvaluateJavascript(js, null));
            }
            catch (Exception)
            {
                this.activity.RunOnUiThread(() => this.webView.EvaluateJavascript(Config.JSBridgeClass + ".DeviceRegistrationResult(false, \"\")", null));
            }
        }
    }
}
