/*
 * Accumulates scaled or unscaled frame time while running and shows it on a TMP label as minutes
 * and seconds. It stops itself once the level manager reports completion. StopTimer freezes the
 * final value, which GetFinalTime returns, while Elapsed stays readable.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Таймер уровня. Останавливается, когда LevelManager.IsComplete становится true.
/// </summary>
public class GameTimer : MonoBehaviour
{
    [Header("Источник остановки")]
    [Tooltip("Скрипт LevelManager. Когда IsComplete = true — таймер останавливается.")]
    public LevelManager levelManager;

    [Tooltip("Если true — таймер сам ищет LevelManager в сцене.")]
    public bool autoFindLevelManager = true;

    [Header("Текст на Canvas")]
    public TMP_Text timerLabel;

    [Header("Формат")]
    [Tooltip("MM:SS — только минуты и секунды. MM:SS.cc — с сотыми.")]
    public bool showHundredths;

    public string prefix = "";
    public string suffix = "";

    [Header("Поведение")]
    [Tooltip("Запустить автоматически при старте сцены.")]
    public bool autoStart = true;

    [Tooltip("Использовать unscaledDeltaTime? true — таймер идёт даже при Time.timeScale = 0.")]
    public bool useUnscaledTime;

    // --- State ---
    public float Elapsed { get; private set; }
    public bool IsRunning { get; private set; }
    /// <summary>
    /// This is false before any run and also for a timer stopped at exactly zero.
    /// </summary>
    public bool IsStopped => !IsRunning && Elapsed > 0f;

    /// <summary>
    /// A value of -1 marks that no time has been frozen yet, so GetFinalTime falls back to Elapsed.
    /// </summary>
    private float _finalTime = -1f;

    // --- Lifecycle ---
    private void Start()
    {
        // The scene is searched only when no manager is assigned.
        if (autoFindLevelManager && levelManager == null)
            levelManager = FindFirstObjectByType<LevelManager>();

        if (autoStart) StartTimer();
        else           UpdateLabel();
    }

    private void Update()
    {
        if (!IsRunning) return;

        // Останов, когда уровень завершён.
        if (levelManager != null && levelManager.IsComplete)
        {
            StopTimer();
            return;
        }

        Elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        UpdateLabel();
    }

    // --- Public API ---

    /// <summary>Запустить таймер с нуля.</summary>
    public void StartTimer()
    {
        Elapsed = 0f;
        _finalTime = -1f;      // -1 = ещё не зафиксирован
        IsRunning = true;
        UpdateLabel();
    }

    /// <summary>
    /// Остановить таймер. Время останавливается, но Elapsed остаётся доступным — можно
    /// показать на экране победы.
    /// </summary>
    public void StopTimer()
    {
        // This guard keeps the first frozen time if StopTimer is called again.
        if (!IsRunning) return;
        IsRunning = false;
        _finalTime = Elapsed;
        UpdateLabel();
        Debug.Log($"[GameTimer] Остановлен на {Format(Elapsed)}");
    }

    /// <summary>Сбросить в 0 без остановки.</summary>
    public void ResetTimer()
    {
        // IsRunning is left as it is, so a running timer keeps counting from zero and a stopped
        // one stays stopped with zero shown.
        Elapsed = 0f;
        _finalTime = -1f;
        UpdateLabel();
    }

    /// <summary>Текущее время в виде строки.</summary>
    public string GetFormattedTime() => Format(Elapsed);

    /// <summary>Итоговое время (зафиксированное при остановке).</summary>
    public string GetFinalTime() =>
        Format(_finalTime >= 0f ? _finalTime : Elapsed);

    // --- Private ---

    private string Format(float t)
    {
        // Example: 125.678 s gives m 2, sFull 5 and hundredths 67, which is shown as 02:05.67.
        if (t < 0f) t = 0f;
        int m = Mathf.FloorToInt(t / 60f);
        int sFull = Mathf.FloorToInt(t % 60f);

        if (showHundredths)
        {
            int hundredths = Mathf.FloorToInt((t * 100f) % 100f);
            return $"{prefix}{m:00}:{sFull:00}.{hundredths:00}{suffix}";
        }
        return $"{prefix}{m:00}:{sFull:00}{suffix}";
    }

    private void UpdateLabel()
    {
        if (timerLabel != null)
            timerLabel.text = Format(Elapsed);
    }
}
