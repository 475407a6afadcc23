// Stand-in for the Android phone the app runs on: launches MainActivity, prints the screen as text and takes commands from stdin.
using System;
using LanreDex.Headless;

namespace LanreDex.Headless
{
    public static class Program
    {
        /// <summary>
        /// Options: --backend URL (else env LANREDEX_BACKEND, else http://127.0.0.1:5080) and
        /// --data DIR (else env LANREDEX_DATA_DIR, else ~/.lanredex). Both reach the app as
        /// environment variables. Then one command per stdin line until quit or end of input.
        /// </summary>
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--backend":
                        Environment.SetEnvironmentVariable("LANREDEX_BACKEND", args[i + 1]);
                        break;
                    case "--data":
                        Environment.SetEnvironmentVariable("LANREDEX_DATA_DIR", args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: [--backend URL] [--data DIR] < commands");
                        return 2;
                }
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANREDEX_BACKEND")))
            {
                Environment.SetEnvironmentVariable("LANREDEX_BACKEND", "http://127.0.0.1:5080");
            }
            var phone = Phone.Start(() => new LanreDex.Droid.MainActivity());
            Console.Write(phone.Screen());
            Console.Out.Flush();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.Write(phone.Execute(line));
                Console.Out.Flush();
            }
            phone.Quit();
            return 0;
        }
    }
}
