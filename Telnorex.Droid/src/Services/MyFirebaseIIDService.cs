/*
 * Sends the device's Firebase registration token to the app server. Android starts this service on
 * the instance-ID event; OnTokenRefresh reads the current token, and SendRegistrationToServer
 * posts it as JSON to the server's fcm endpoint. One static HttpClient is shared by every call.
 * Its default headers are cleared and set again before each post, so they carry the current values
 * of the authentication constants. Request and read failures are only written to the console.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Telnorex.Commons;
using Android.App;
using Android.Util;
using Firebase.Iid;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

namespace Telnorex.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        private static HttpClient _client;

        private const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        /// <summary>
        /// Also called after each login (NotificationService), once the tokens are there.
        /// </summary>
        internal static async void SendRegistrationToServer(string token)
        {

            // The first call creates the client and sets its timeout to 30 seconds. Later calls
            // reuse it and only rebuild the headers.
            if (_client is null) {
                _client = new HttpClient();
                // A client accepts these only before its first request.
                _client.Timeout = new TimeSpan(0,0,30);
                SetRequestHeaders();
            } else {
                _client.DefaultRequestHeaders.Clear();
                SetRequestHeaders();
            }

            // No separator is added, so the path is appended directly to ServerUri.
            string url = $"{Enviroment.ServerUri}api/v1/admin/fcm";
            var uri = new Uri(url);

            // The request body is a JSON object whose one field, token_fcm, holds the token
            // string.
            var jsonData = "{\"token_fcm\":\"" + token + "\"}";

            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            var response = new HttpResponseMessage();

            try {
                // The body's content type comes from the StringContent as application/json.
                response = await _client.PostAsync(url, content);
                var result = await response.Content.ReadAsStringAsync();
                Console.WriteLine(result);
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        static void SetRequestHeaders()
        {
            _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Constants.AuthenticationToken);
            _client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            _client.DefaultRequestHeaders.TryAddWithoutValidation("automation-token", Constants.LoginToken);
        }
    }
}
