using UnityEngine;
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
        Example.Open(name, build);
    }

    public static void Run(params string[] commands)
    {
        foreach (var c in commands) Example.Run(c);
    }

    public static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
}
