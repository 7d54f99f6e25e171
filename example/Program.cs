// The host: loads LetItGrow as BepInEx does, runs the stand-in world, reads a player's or
// operator's commands from stdin (one a line, '#' comments) and prints what they would see.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host(System.Console.Out.WriteLine);
            host.Start(args);
            string line;
            while (host.Running && (line = System.Console.ReadLine()) != null)
            {
                host.Execute(line);
            }
            if (host.Running)
            {
                host.Execute("quit");
            }
            return 0;
        }
    }
}
