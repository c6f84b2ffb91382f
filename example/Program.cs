// The example: starts the game on its main menu and plays it from typed commands, one a line,
// printing the screen after each (README, "Playing"). "adlib" runs the Tizen AdLib example instead.
using System;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Contains("adlib"))
            {
                TizenAdLibExample.Run(Console.Out);
                return;
            }
            string build = Environment.GetEnvironmentVariable("GAME_BUILD");
            if (!string.IsNullOrEmpty(build) && !Enum.IsDefined(typeof(BuildConfigurator.BuildType), build))
            {
                Console.Error.WriteLine("GAME_BUILD: unknown build type " + build + "; one of " + string.Join(", ", Enum.GetNames(typeof(BuildConfigurator.BuildType))));
                Environment.Exit(1);
            }
            Commands.Start();
            Console.Write(Commands.Screen());
            string line;
            while (!Host.Quitted && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                string answer = Commands.Run(line);
                if (answer.Length > 0) Console.WriteLine(answer);
                if (!Host.Quitted) Console.Write(Commands.Screen());
            }
            Host.Quit();
        }
    }
}
