// Stands in for the phone: the console is its screen and its touch, one command a line (see README.md).
using System;

namespace ZALTALIA.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone(Environment.GetEnvironmentVariable("ZALTALIA_PLATFORM") ?? "Android");
            Console.WriteLine(phone.Screen());
            string line;
            while (phone.Crash == null && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line);
                Console.WriteLine(phone.Run(line));
            }
            if (phone.Crash == null) return 0;
            Console.WriteLine("CRASH: " + phone.Crash);
            return 1;
        }
    }
}
