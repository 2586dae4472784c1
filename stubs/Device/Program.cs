// Stands in for an Android phone with the app installed: starts the app (its MainLauncher activity) on the
// phone stand-in and plays the user:
//   dotnet run --project stubs/Device [-- --push http://127.0.0.1:5080/]
// --push: where the phone's Firebase stand-in collects the push messages for its token (the backend
// stand-in's base address; default http://127.0.0.1:5080/), --no-push: none. The app's data (settings,
// database, push token) lies under HOME, so devices with different HOME folders are different phones.
using System;
using System.Text;

namespace LANROLIA.PhoneDevice
{
    public static class Program
    {
        private const string c_defaultPushAddress = "http://127.0.0.1:5080/";

        public static int Main(string[] args)
        {
            Uri pushAddress = new Uri(c_defaultPushAddress);
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--push" when i + 1 < args.Length:
                        if (!Uri.TryCreate(args[++i], UriKind.Absolute, out pushAddress))
                        {
                            Console.Error.WriteLine($"'{args[i]}' is no address such as {c_defaultPushAddress}");
                            return 2;
                        }
                        break;
                    case "--no-push":
                        pushAddress = null;
                        break;
                    default:
                        Console.Error.WriteLine("usage: LANROLIA.Device [--push <backend base address> | --no-push]");
                        return 2;
                }
            }

            Console.OutputEncoding = Encoding.UTF8;
            using (var device = new PhoneDevice(pushAddress, Console.Out))
            {
                device.Start(typeof(LANROLIA.MobileClient.Droid.MainActivity).Assembly);
                device.Write("# 'help' lists the commands");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (Console.IsInputRedirected)
                    {
                        device.Write("> " + line);
                    }
                    if (!device.Execute(line))
                    {
                        break;
                    }
                }
            }
            return 0;
        }
    }
}
