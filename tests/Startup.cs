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
            Assert.StartsWith("view: MainMenu", Play.Start());
            Assert.IsType<MainMenu>(Singleton<ViewManager>.inst.CurrentView);
            Assert.Empty(Host.Exceptions);
            Assert.DoesNotContain(Host.Log, l => l.StartsWith("Error"));
        }
    }
}
