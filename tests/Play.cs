using Example;
using Xunit;

namespace Tests
{
    /// <summary>Plays the game through the example's typed commands, as a player does.</summary>
    internal static class Play
    {
        /// <summary>A new start on the main menu (preferences from GAME_PREFS, else none).</summary>
        public static string Start(System.Action beforeStart = null)
        {
            Commands.Start(beforeStart);
            return Commands.Screen();
        }

        /// <summary>Runs each command, failing when one is refused; answers the screen after them.</summary>
        public static string Do(params string[] lines)
        {
            foreach (var line in lines)
                Assert.Equal(string.Empty, Commands.Run(line));
            return Commands.Screen();
        }
    }
}
