// The headless Android device: starts the app's launcher activity, prints the screen as text and runs the typed commands (stand-in for a tablet, see README "Start").
using System;
using System.Globalization;
using System.Reflection;
using Android.App;
using Android.OS;

namespace AndroidDevice
{
    public static class Program
    {
        private const string Usage =
            "usage: Telnorex.Device [--model <name>] [--size <W>x<H>] [--density <d>] [--notch]\n" +
            "commands: show | tap <text or x:Name> | type <placeholder or x:Name> <text> | pick <picker> <item> | pull [text or x:Name] |\n" +
            "          back | rotate | js <data> | push [key=value …] <message> | wait <seconds> | quit";

        public static int Main(string[] args)
        {
            var options = DeviceOptions.Parse(args);
            if (options == null)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // The screen keeps standard output; as on Android, what the app itself writes to the
            // console goes to the log (standard error).
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            var device = Device.Start(options);
            screen.WriteLine(device.Show());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    break;
                screen.WriteLine("> " + line);
                var result = device.Execute(line);
                if (!string.IsNullOrEmpty(result))
                    screen.WriteLine(result);
                if (device.Activity.IsFinishing)
                {
                    screen.WriteLine("(l'activité est terminée)");
                    break;
                }
                screen.WriteLine(device.Show());
            }
            return 0;
        }
    }

    public class DeviceOptions
    {
        public string Model { get; set; } = "SM-T580";

        public int Width { get; set; } = 1920;

        public int Height { get; set; } = 1200;

        public float Density { get; set; } = 1.5f;

        public bool Notch { get; set; }

        public static DeviceOptions Parse(string[] args)
        {
            var options = new DeviceOptions();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--model" when i + 1 < args.Length:
                        options.Model = args[++i];
                        break;
                    case "--size" when i + 1 < args.Length:
                        var parts = args[++i].ToLowerInvariant().Split('x');
                        if (parts.Length != 2 || !int.TryParse(parts[0], out var w) || !int.TryParse(parts[1], out var h))
                            return null;
                        options.Width = w;
                        options.Height = h;
                        break;
                    case "--density" when i + 1 < args.Length:
                        if (!float.TryParse(args[++i], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) || d <= 0)
                            return null;
                        options.Density = d;
                        break;
                    case "--notch":
                        options.Notch = true;
                        break;
                    default:
                        return null;
                }
            }
            return options;
        }
    }

    /// <summary>
    /// A started device: the app's activity, the screen and the commands.
    /// </summary>
    public class Device
    {
        private Device(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; }

        public static TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(400);

        public static TimeSpan MaxSettle { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Launches the launcher activity of the Telnorex.Droid assembly and waits until the UI settles.
        /// </summary>
        public static Device Start(DeviceOptions options)
        {
            var app = Assembly.Load("Telnorex.Droid");
            var activity = ActivityThread.Launch(app, options.Model, options.Width, options.Height, options.Density, options.Notch);
            Settle();
            return new Device(activity);
        }

        public static void Settle()
        {
            Looper.MainLooper.WaitIdle(Quiet, MaxSettle);
        }

        public string Show()
        {
            return Looper.MainLooper.Send(Screen.Render);
        }

        /// <summary>
        /// Runs one command line on the main looper and waits until the UI settles; returns the
        /// command's message (empty when it just worked).
        /// </summary>
        public string Execute(string line)
        {
            var result = Commands.Run(this, line);
            Settle();
            return result;
        }
    }
}
