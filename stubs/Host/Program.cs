// The start: runs the game stand-in with ElteVik loaded and reads one command a line.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var session = new GameSession(args.Length > 0 ? args[0] : "game");
            session.Start();
            Console.WriteLine("Commands: " + GameSession.Commands);
            string line;
            while (!session.Quit && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                session.Run(line);
            }
            if (!session.Quit) session.Run("quit");
        }
    }
}
