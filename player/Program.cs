using System;
using System.Linq;
using Lobby;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// Starts the game as the Unity host does: starts the lobby stand-in on this machine, registers
    /// the scenes, loads the first one (Splash) and runs frames on the clock until the flow reaches a
    /// scene with nothing registered yet or the frame limit.
    /// </summary>
    public static class Program
    {
        public const int MaxFrames = 60 * 60 * 5;

        public static int Main(string[] args)
        {
            using (var lobby = new LobbyServer(LobbyServer.FindContentFolder()))
            {
                lobby.Start();
                Console.WriteLine("== lobby stand-in on 127.0.0.1:" + lobby.Port);
                EngineLoop.RealTime = true;
                Scenes.Register(lobby);
                SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("== scene " + scene.name + " loaded at " + Time.time.ToString("F2") + " s");

                SceneManager.LoadScene("Splash");
                EngineLoop.RunUntil(() => { BattleScene.Act(); return EngineLoop.LoadedScenes.Any(s => !EngineLoop.IsSceneRegistered(s)); }, MaxFrames);
                if (BattleScene.Winner != null)
                    Console.WriteLine("== battle won by " + BattleScene.Winner + "; tutorial step reached: " + (Tutorial.Instance ? Tutorial.Instance.tutorialId : "none"));

                string last = EngineLoop.LoadedScenes.LastOrDefault();
                if (last != null && !EngineLoop.IsSceneRegistered(last))
                    Console.WriteLine("== the scene " + last + " has nothing registered yet: the start stops here.");
                else
                    Console.WriteLine("== stopped after " + MaxFrames + " frames in " + last);
            }
            return 0;
        }
    }
}
