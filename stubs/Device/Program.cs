// Stands in for a phone with the app installed: boots SafeChat.Droid on the Android device stand-in
// and reads the user's commands from stdin, printing the screen after each.
using System;
using System.IO;
using System.Reflection;
using Android.StandIn;

namespace SafeChat.DeviceConsole
{
    public static class Program
    {
        const string Help = "commands: tap ID | type ID TEXT | check ID on|off | press BUTTON | back | pick PATH | " +
            "network wifi|cellular|none | push TITLE|BODY | wait SECONDS | home | open | screen | quit";

        public static int Main(string[] args)
        {
            string data = Environment.GetEnvironmentVariable("SAFECHAT_DEVICE_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "device-data");
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--data") data = args[i + 1];
            bool echo = Console.IsInputRedirected;

            var device = Device.Boot(Assembly.Load("SafeChat.Droid"), data);
            Console.WriteLine(Help);
            Console.Write(device.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (echo) Console.WriteLine("> " + line);
                var space = line.IndexOf(' ');
                var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    if (command == "quit" || command == "exit") return 0;
                    Run(device, command, rest);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
                Console.Write(device.Screen());
            }
            return 0;
        }

        static void Run(Device device, string command, string rest)
        {
            string First() => rest.Split(' ')[0];
            string AfterFirst() => rest.IndexOf(' ') < 0 ? "" : rest.Substring(rest.IndexOf(' ') + 1);
            switch (command)
            {
                case "tap": device.Tap(rest); break;
                case "type": device.Type(First(), AfterFirst()); break;
                case "check":
                    if (AfterFirst() != "on" && AfterFirst() != "off") throw new ArgumentException("check ID on|off");
                    device.Check(First(), AfterFirst() == "on");
                    break;
                case "press": device.Press(rest); break;
                case "back": device.Back(); break;
                case "pick": device.Pick(rest); break;
                case "network": device.Network(rest); break;
                case "push":
                    var bar = rest.IndexOf('|');
                    if (!device.Push(bar < 0 ? rest : rest.Substring(0, bar), bar < 0 ? "" : rest.Substring(bar + 1)))
                        Console.WriteLine("(not delivered: the Notification Hub has no registration for this device)");
                    break;
                case "wait": device.Wait(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "home": device.Home(); break;
                case "open": device.Open(); break;
                case "screen": break;
                default: throw new ArgumentException(Help);
            }
        }
    }
}
