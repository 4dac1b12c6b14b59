/*
 * Checks that the Splash scene, created with a 0.3-second delay, loads GameFlow only after that
 * much wall-clock time and leaves it as the active scene.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests : IDisposable
    {
        public StartTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // Dispose turns real time off again so later tests don't inherit this test's clock.
            EngineLoop.RealTime = false;
            EngineLoop.Reset();
        }

        [Fact]
        public void SplashActivatesGameFlowOnlyAfterItsDelay()
        {
            const float delay = 0.3f;
            EngineLoop.RealTime = true;
            EngineLoop.FrameTime = 0.01f;
            EngineLoop.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<Splash>().delay = delay);
            var started = DateTime.Now;

            SceneManager.LoadScene("Splash");
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.LoadedScenes.Contains("Splash"), 5));
            // Runs five frames with a condition that never holds, too few to reach the delay, so
            // GameFlow must still be absent.
            EngineLoop.RunUntil(() => false, 5);
            Assert.DoesNotContain("GameFlow", EngineLoop.LoadedScenes);

            Assert.True(EngineLoop.RunUntil(() => EngineLoop.LoadedScenes.Contains("GameFlow"), 500));
            // Measured against wall-clock time.
            Assert.True((DateTime.Now - started).TotalSeconds >= delay);
            Assert.Equal(new[] { "Splash", "GameFlow" }, EngineLoop.LoadedScenes.ToArray());
            Assert.Equal("GameFlow", SceneManager.GetActiveScene().name);
        }
    }
}
