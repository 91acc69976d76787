// Stands in for Com.OneSignal (push notifications): the members App calls. The phone's id for the app is kept in a file of the
// phone's data folder, so it stays the same from one start of the phone to the next; the pushes come from the push service's
// part in the backend (push/Open), reached through the phone's network (ModernHttpClient), and a tapped one goes to the app's handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        string appId, playerId;
        Action<OSNotificationOpenedResult> opened;

        public OneSignal StartInit(string appId) { this.appId = appId; return this; }
        public OneSignal HandleNotificationOpened(Action<OSNotificationOpenedResult> handler) { opened = handler; return this; }

        // The app is registered on this phone: its id made at the first start, kept in the phone's data folder.
        public void EndInit()
        {
            // The id is made here, under the temp folder, one per app id; OneSignal itself gets it
            // from its servers.
            string file = Path.Combine(Path.GetTempPath(), "ZALTALIA", "OneSignal", appId);
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, Guid.NewGuid().ToString());
            }
            playerId = File.ReadAllText(file);
        }

        // This phone has one id, as the player id and as the push token.
        public void IdsAvailable(Action<string, string> ids) => ids(playerId, playerId);

        // The phone: the user taps the newest notification sent to this phone and not yet opened (false: there is none).
        public static bool TapNewest()
        {
            // OneSignal itself has no such call.
            using var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            var body = new StringContent(JsonSerializer.Serialize(new { PlayerID = Current.playerId }), Encoding.UTF8, "application/json");
            HttpResponseMessage response = client.PostAsync("https://onesignal.example/api/push/Open", body).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode) return false;
            JsonElement push = JsonDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()).RootElement;
            Current.opened?.Invoke(new OSNotificationOpenedResult
            {
                notification = new OSNotification
                {
                    payload = new OSNotificationPayload
                    {
                        title = push.GetProperty("Title").GetString(),
                        body = push.GetProperty("Body").GetString(),
                        additionalData = push.GetProperty("Data").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt64() : p.Value.ToString())
                    }
                }
            });
            return true;
        }
    }
}

namespace Com.OneSignal.Abstractions
{
    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationPayload
    {
        public string title, body;
        public Dictionary<string, object> additionalData;
    }
}
