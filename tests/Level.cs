using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Запуск как у старта: сброс, устройства, сцена, кадры по 1/60 с.</summary>
static class Level
{
    public static void Load()
    {
        Open("Level", Example.BuildLevel);
    }

    /// <summary>Своя маленькая сцена для ветки правила.</summary>
    public static void Open(string name, System.Action build)
    {
        Engine.Reset();
        InputSystem.AddDevice<Keyboard>();
        InputSystem.AddDevice<Mouse>();
        SceneManager.AddScene(name, build);
        SceneManager.LoadScene(0);
        Engine.Frame(Example.FrameSeconds);
    }

    public static void Run(params string[] commands)
    {
        foreach (var c in commands) Example.Run(c);
    }

    public static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
}
