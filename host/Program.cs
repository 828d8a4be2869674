// The start: does the engine's part and no more. Loads the Title scene, runs frames, and reads
// typed commands from standard input, one a line (see README).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = Environment.GetEnvironmentVariable("SCORCHED_SAVE");
            string server = Environment.GetEnvironmentVariable("SCORCHED_SERVER");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--save") save = args[++i];
                else if (args[i] == "--server") server = args[++i];
            }

            Game.Start(save, server);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                string output = Game.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
            Game.Run("quit");
            return 0;
        }
    }
}
