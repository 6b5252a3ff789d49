// The device events Android would deliver to the app, as commands of the start: GPS fixes, a heart-rate belt in range,
// the Facebook account of the login, the duration picker's answer, a notification's buttons and a push message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Widget;
using Firebase.Messaging;
using Lannetra.Droid.Services.Notification;
using Plugin.BLE;
using Plugin.FacebookClient;

static partial class Program
{
    const string EventsHelp = @"Device events:
  gps <lat> <lon>         the GPS gets a fix
  walk <n> [km/h]         <n> fixes, one every 2 s, going north (10 km/h unless given)
  belt <bpm> [name]       a heart-rate belt is in range and sends <bpm>
  facebook <e-mail> [name]  the account the Facebook login gives (choose it before tapping Facebook)
  duration <h:m:s>        answer the open duration dialog ('duration cancel' closes it)
  button <n> <text>       tap the button <text> of notification <n>
  push [redirect [url]] <message>  a push message arrives (redirect: a number, 7 = URL)
  events                  this list";

    static double _latitude = 48.8566, _longitude = 2.3522;

    static partial void AddDeviceEvents(Dictionary<string, Action<string>> commands)
    {
        Console.WriteLine(EventsHelp);
        commands["gps"] = a =>
        {
            var parts = a.Split(' ');
            Fix(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), 0);
        };
        commands["walk"] = Walk;
        commands["belt"] = Belt;
        commands["facebook"] = a =>
        {
            var parts = a.Split(new[] { ' ' }, 2);
            var id = Key(parts[0]);
            FacebookClientManager.Account = new FacebookAccount { Id = id, Email = parts[0], Name = parts.Length > 1 ? parts[1] : parts[0].Split('@')[0], Token = "facebook-token." + id };
        };
        commands["duration"] = Duration;
        commands["button"] = a =>
        {
            var parts = a.Split(new[] { ' ' }, 2);
            var notification = AndroidSystem.NotificationManager.Posted.Values.ElementAt(int.Parse(parts[0]) - 1);
            var action = notification.Actions.FirstOrDefault(b => string.Equals(b.Title, parts[1], StringComparison.OrdinalIgnoreCase));
            if (action.Intent == null)
                Console.WriteLine("The notification has no button \"" + parts[1] + "\".");
            else
                action.Intent.Send();
        };
        commands["push"] = a =>
        {
            // An optional leading number is the redirect; redirect 7 (URL) takes the address after it.
            var words = a.Split(' ').ToList();
            var data = new Dictionary<string, string>();
            if (words.Count > 1 && int.TryParse(words[0], out var redirect))
            {
                data["redirect"] = words[0];
                words.RemoveAt(0);
                if (redirect == 7 && words.Count > 1)
                {
                    data["url"] = words[0];
                    words.RemoveAt(0);
                }
            }

            data["message"] = string.Join(" ", words);
            var service = new LannetraFirebaseMessagingService();
            service.OnCreate();
            service.OnMessageReceived(new RemoteMessage(data));
        };
        commands["events"] = _ => Console.WriteLine(EventsHelp);
    }

    /// <summary>A GPS fix reaches every app asking for fixes, and is the phone's last known position.</summary>
    static void Fix(double latitude, double longitude, float speed)
    {
        _latitude = latitude;
        _longitude = longitude;
        Xamarin.Essentials.Geolocation.LastKnownLocation = new Xamarin.Essentials.Location(latitude, longitude);
        var client = LocationServices.Client;
        if (client.Requests.Count == 0)
            Console.WriteLine("(no app asks for the position)");
        client.Deliver(new Android.Locations.Location("fused") { Latitude = latitude, Longitude = longitude, Altitude = 35, Accuracy = 5, Speed = speed });
    }

    /// <summary>The fixes come as the session's request asks (every 2 s); the app keeps working in between.</summary>
    static void Walk(string args)
    {
        var parts = args.Split(' ');
        int count = int.Parse(parts[0]);
        double kmh = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 10;
        // 2 s at kmh, in degrees of latitude (111.2 km each).
        double step = kmh / 3600 * 2 / 111.2;
        for (int i = 0; i < count; i++)
        {
            if (i > 0)
                Looper.Pump(2000, 2000, e => Console.WriteLine("! " + e.Message));
            Fix(_latitude + step, _longitude, (float)(kmh / 3.6));
        }
    }

    static void Belt(string args)
    {
        var parts = args.Split(new[] { ' ' }, 2);
        var name = parts.Length > 1 ? parts[1] : "HR belt";
        var belt = BluetoothRange.Devices.FirstOrDefault(d => d.Name == name) ?? BluetoothRange.AddHeartRateBelt(name);
        belt.PushHeartRate(int.Parse(parts[0]));
    }

    /// <summary>Sets the wheels of the open duration dialog and taps OK.</summary>
    static void Duration(string args)
    {
        var dialog = AlertDialog.Showing;
        if (dialog == null || !(dialog.View is LinearLayout wheels))
        {
            Console.WriteLine("No duration dialog is open.");
            return;
        }

        if (args == "cancel")
        {
            dialog.Press(DialogButtonType.Negative);
            return;
        }

        var values = args.Split(':').Select(int.Parse).ToArray();
        for (int i = 0; i < values.Length && i < wheels.Children.Count; i++)
            ((NumberPicker)wheels.Children[i]).Value = values[i];
        dialog.Press(DialogButtonType.Positive);
    }

    /// <summary>A stable account id for an e-mail, so the same account signs in again after a restart.</summary>
    static string Key(string email)
    {
        using (var sha = SHA256.Create())
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant())).Take(8).Select(b => b.ToString("x2")));
    }
}
