using System;

namespace Banditry.Host
{
    public static class Program
    {
        // Usage: Banditry.Host MODULE_FOLDER, then one command a line on standard input.
        public static void Main(string[] args)
        {
            var host = new GameHost(args.Length > 0 ? args[0] : "Module");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Run(line);
            }
        }
    }
}
