// Заглушка Unity (не сам движок): UnityEngine.SceneManagement — сцены регистрируются хостом
// (AddScene) как действие, которое строит их объекты.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> _scenes = new List<(string, Action)>();
        static int _active = -1;
        static int _pending = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Регистрирует следующий индекс сборки.</summary>
        public static void AddScene(string name, Action build) => _scenes.Add((name, build));

        public static Scene GetActiveScene() =>
            new Scene { buildIndex = _active, name = _active >= 0 ? _scenes[_active].name : "" };

        /// <summary>Загрузка начинается в следующем кадре.</summary>
        public static void LoadScene(int sceneBuildIndex) => _pending = sceneBuildIndex;

        internal static void LoadPending()
        {
            if (_pending < 0) return;
            int index = _pending;
            _pending = -1;
            Engine.DestroyScene();
            _active = index;
            Engine.BuildScene(_scenes[index].build);
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Forget()
        {
            _scenes.Clear();
            _active = _pending = -1;
        }
    }
}
