/*
 * Holds the game's identifier and key, the bridge name the page uses, and the start and API
 * addresses.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Telephony;
using Android.Views; 
using Android.Widget;
using Android.Webkit;

namespace Solranor.Matrix.Android
{
    public static class Config
    {
        public const int GameID = 12;
        public const string GameSecret = "YOUR_GAME_SECRET_KEY";
        /// <summary>
        /// Both addresses are read once from environment variables, falling back to the literals
        /// when unset.
        /// </summary>
        public static readonly string StartUrl = System.Environment.GetEnvironmentVariable("START_URL") ?? "http://cardgame.example?platform=android";
        public static readonly string ApiUrl = System.Environment.GetEnvironmentVariable("API_URL") ?? "https://api.cardgame.example";
        public const string JSBridgeClass = "Platform";
    }
}
