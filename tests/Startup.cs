using System.Linq;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class Startup
    {
        [Fact]
        public void GameStartsOnTheMainMenuWithoutErrors()
        {
            Commands.Start();

            Assert.IsType<MainMenu>(Singleton<ViewManager>.inst.CurrentView);
            Assert.StartsWith("view: MainMenu", Commands.Screen());
            Assert.Empty(Host.Exceptions);
            Assert.DoesNotContain(Host.Log, l => l.StartsWith("Error"));
        }
    }
}
