// The start: launches MainActivity on the stand-in device, does Android's part and no more, and
// prints each message the app sends and each notification it posts. Host events come from
// standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Views;
using landenex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Xml;

/// <summary>
/// Runs the app from the console: Main wires console printers to the messaging center, to the
/// device's notification event and to Asp's packet event, then launches MainActivity and turns each
/// line of standard input into one device call. The printers are attached before Launch, so
/// anything sent while the activity starts is printed too. The first word of a line picks the event
/// and the remaining words are its arguments. An exception from parsing or from the device is
/// printed and reading goes on. End of input or quit ends Main.
/// </summary>
static class Program
{
    static void Main()
    {
        var device = new StandIn.Device();
        // One object is the subscriber for every message type, so all of these subscriptions share
        // one owner.
        var listener = new object();
        // Subscribes under the name of each MessageType value. A message sent under any other name
        // prints nothing.
        foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
            MessagingCenter.Subscribe<Messenger>(listener, type.ToString(), m => Console.WriteLine($"message {m.Type} {m.From} {m.Key} {m.Value}"));
        device.NotificationPosted += (id, n) => Console.WriteLine(
            $"notification {id} {n.Extras.GetString(Notification.ExtraTitle)}: {n.Extras.GetString(Notification.ExtraText)}");

        // Asp raises this from ProcessNotificationPacket with the packet's type and content.
        EvleNia.Asp.NotificationPacketReceived += (type, packet) => Console.WriteLine($"packet {type} {packet}");

        device.Launch<MainActivity>();
        Console.WriteLine($"launched {device.PackageName} on {device.StorageFolder}");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries makes repeated spaces harmless: "touch  up" gives {"touch","up"}.
            // A blank line gives an empty array and is skipped.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                continue;
            try
            {
                switch (w[0])
                {
                    case "touch":
                        // With no second word the action is Down. The parse ignores case, so
                        // "touch up" gives Up, and an unknown name throws into the catch. Every
                        // touch lands at 0,0.
                        var action = w.Length > 1 ? Enum.Parse<MotionEventActions>(w[1], true) : MotionEventActions.Down;
                        device.Touch(action, 0, 0);
                        break;
                    case "proximity":
                        // Invariant culture makes "0.5" parse the same under any host locale. A
                        // missing value throws IndexOutOfRangeException, which the catch reports.
                        device.Proximity(float.Parse(w[1], CultureInfo.InvariantCulture));
                        break;
                    case "result":
                        // The second word is the request code, and only a third word of exactly
                        // "ok" gives Result.Ok. For example, "result 7 ok" gives 7 Ok, while
                        // "result 7" or "result 7 yes" gives 7 Canceled.
                        device.ActivityResult(int.Parse(w[1]), w.Length > 2 && w[2] == "ok" ? Result.Ok : Result.Canceled);
                        break;
                    case "back":
                        device.Back();
                        // Printed only when the back press left the activity finishing.
                        if (device.Activity.IsFinishing)
                            Console.WriteLine("finished");
                        break;
                    case "pause": device.Pause(); break;
                    case "resume": device.Resume(); break;
                    case "stop": device.Stop(); break;
                    case "destroy": device.Destroy(); break;
                    // The when guards give push two forms. Plain "push", or push with any other
                    // second word, falls to default as an unknown event.
                    case "push" when w.Length > 1 && w[1] == "notification":
                        // The third word is the title, or null when it is missing, and the later
                        // words joined by single spaces are the body: "push notification Hi see
                        // you" gives title Hi and body "see you".
                        device.PushNotification(w.ElementAtOrDefault(2), string.Join(" ", w.Skip(3)));
                        break;
                    case "push" when w.Length > 1 && w[1] == "data":
                        // Each word after data is split at its first '=' only, so "a=1=2 b" gives
                        // a → "1=2" and b → null. A repeated key makes ToDictionary throw, which
                        // the catch reports.
                        device.PushData(w.Skip(2).Select(kv => kv.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv.ElementAtOrDefault(1)));
                        break;
                    case "token":
                        // With no second word the token is null.
                        device.NewToken(w.ElementAtOrDefault(1));
                        break;
                    // Returns from Main at once, so later input is never read.
                    case "quit": return;
                    default:
                        Console.WriteLine("unknown event: " + line);
                        break;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is shown, and the loop goes on with the next line.
                Console.WriteLine("error: " + e.Message);
            }
        }
    }
}
