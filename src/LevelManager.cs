/*
 * Tracks one level's cleaning progress and ends it in a win or a loss. Start gathers the DirtSpot
 * components under a root transform into a set and counts those already clean. After that, counts
 * change only through the static DirtSpot.OnCleaned event and the battery's OnDepleted event, both
 * subscribed in OnEnable. Each handler checks State first, so once the level is Won or Lost, later
 * events do nothing. Progress goes into a target value that Update eases the display toward using
 * unscaled time, so the bar still animates while the game is paused.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Менеджер одного уровня. Считает пятна под dirtRoot, обновляет UI,
/// триггерит Победу или Поражение, владеет рестартом.
///
/// Источник правды: события DirtSpot.OnCleaned / Battery.OnDepleted.
/// Никаких Update'ов со сканированием мира.
/// </summary>
public class LevelManager : MonoBehaviour
{
    // -------------------------------------------------- Статус уровня --------
    public enum LevelState { Playing, Won, Lost }
    /// <summary>
    /// Starts as Playing and changes only in Win or Lose, each of which returns early unless State
    /// is still Playing, so it changes at most once per scene load.
    /// </summary>
    public LevelState State { get; private set; } = LevelState.Playing;

    // -------------------------------------------------- Источники данных -----
    [Header("Источники данных")]
    public Transform dirtRoot;
    /// <summary>
    /// If left empty, Awake takes the Battery on the first RobotController found; Awake runs before
    /// OnEnable, so a battery found this way is still subscribed.
    /// </summary>
    public Battery battery;
    public GameTimer gameTimer;
    public RobotController robot;

    // -------------------------------------------------- UI: основной процент --
    [Header("Текст процента на Canvas")]
    public TMP_Text progressLabel;
    public Slider slider;
    /// <summary>
    /// {0} receives the percentage (0–100) and {1} the progress colour as an RGB hex string without
    /// '#'; a format without {1} keeps its own fixed colour.
    /// </summary>
    public string progressFormat = "Очищено: <color=#FFD600>{0:F0}%</color>";
    public bool smoothProgress = true;
    /// <summary>
    /// Measured in progress units (0..1) per second: at 4, a swing from 0 to 1 takes 0.25 s.
    /// </summary>
    [Min(0.1f)]
    public float smoothSpeed = 4f;

    // -------------------------------------------------- UI: панель победы -----
    [Header("Победа")]
    public GameObject winPanel;
    public AudioClip winSound;

    [Header("Статистика на карточке победы")]
    public TMP_Text timeText;
    public TMP_Text avgSpeedText;
    public TMP_Text distanceText;
    public TMP_Text rechargesText;
    [Header("Форматы статистики")]
    public string timeFormat     = "Время: {0}";
    /// <summary>
    /// The value passed here is in centimetres per second, converted from metres and seconds in
    /// PopulateWinStats.
    /// </summary>
    public string avgSpeedFormat = "Средняя скорость: {0:F0} см/с";
    public string distanceFormat = "Пройдено: {0:F1} м";
    public string rechargesFormat = "Подзарядок: {0}";

    // -------------------------------------------------- UI: панель поражения --
    [Header("Поражение")]
    public GameObject losePanel;
    public AudioClip loseSound;
    /// <summary>
    /// Checked only in Update while State is Lost; a won level has no key restart here.
    /// </summary>
    public Key restartKey = Key.F;
    [Tooltip("Паузить игру при победе/поражении.")]
    public bool pauseOnEnd = true;

    // -------------------------------------------------- Внутреннее ----------
    [Header("Поиск")]
    public bool autoFindRoot = true;

    /// <summary>
    /// Only spots in this set count toward progress; cleaning events from spots outside dirtRoot
    /// are ignored by HandleCleaned.
    /// </summary>
    private readonly HashSet<DirtSpot> _spots = new HashSet<DirtSpot>();

    public int TotalSpots { get; private set; }
    public int CleanedSpots { get; private set; }

    /// <summary>
    /// Example: 3 of 8 cleaned gives 0.375; with no spots it returns 0 instead of dividing by zero.
    /// </summary>
    public float Progress01 => TotalSpots == 0 ? 0f : (float)CleanedSpots / TotalSpots;
    /// <summary>
    /// A level with zero spots is never complete.
    /// </summary>
    public bool IsComplete => TotalSpots > 0 && CleanedSpots >= TotalSpots;

    /// <summary> Уровень всё ещё идёт (ни победа, ни поражение). </summary>
    public bool IsPlaying => State == LevelState.Playing;

    /// <summary>
    /// Fills any references not set in the Inspector by searching the scene.
    /// </summary>
    private void Awake()
    {
        if (battery == null)
        {
            var rc = FindFirstObjectByType<RobotController>();
            if (rc != null) battery = rc.GetComponent<Battery>();
        }
        if (robot == null) robot = FindFirstObjectByType<RobotController>();
        if (gameTimer == null) gameTimer = FindFirstObjectByType<GameTimer>();
    }

    /// <summary>
    /// Order matters: spots are counted before the target is set, and UpdateUI(true) snaps the
    /// display to the current ratio so the bar does not animate up from zero on load.
    /// </summary>
    private void Start()
    {
        CollectSpots();
        _targetProgress = Progress01;
        UpdateUI(true);
        if (winPanel != null) winPanel.SetActive(false);
        if (losePanel != null) losePanel.SetActive(false);
    }

    /// <summary>
    /// OnCleaned is static, so the matching unsubscribe in OnDisable keeps a destroyed manager from
    /// staying on the event after a scene reload.
    /// </summary>
    private void OnEnable()
    {
        DirtSpot.OnCleaned += HandleCleaned;
        // Only a battery known at enable time is subscribed; one assigned later gets no handler.
        if (battery != null) battery.OnDepleted += HandleBatteryDepleted;
    }

    private void OnDisable()
    {
        DirtSpot.OnCleaned -= HandleCleaned;
        if (battery != null) battery.OnDepleted -= HandleBatteryDepleted;
    }

    // -------------------------------------------------- Сбор пятен ----------
    private void CollectSpots()
    {
        _spots.Clear();

        // The tag lookup runs only when no root is assigned and autoFindRoot is on.
        if (dirtRoot == null && autoFindRoot)
        {
            var go = GameObject.FindWithTag("DirtRoot");
            if (go != null) dirtRoot = go.transform;
        }

        if (dirtRoot == null)
        {
            Debug.LogWarning("[LevelManager] dirtRoot не задан — некому считать пятна.");
            TotalSpots = 0;
            CleanedSpots = 0;
            return;
        }

        // includeInactive: true means disabled spots under the root still count toward the total.
        var spots = dirtRoot.GetComponentsInChildren<DirtSpot>(includeInactive: true);
        foreach (var s in spots) _spots.Add(s);

        TotalSpots = _spots.Count;
        CleanedSpots = 0;
        // Spots already clean when scanned count as cleaned, so a rescan keeps partial progress.
        foreach (var s in spots)
            if (s.IsClean) CleanedSpots++;

        Debug.Log($"[LevelManager] Пятен на уровне: {TotalSpots}, уже убрано: {CleanedSpots}");
    }

    // -------------------------------------------------- Логика победы -------
    private void HandleCleaned(DirtSpot spot)
    {
        if (State != LevelState.Playing) return;
        // Ignores events for spots outside the collected set.
        if (!_spots.Contains(spot)) return;

        CleanedSpots++;
        _targetProgress = Progress01;
        // With smoothing off, the display jumps to the new value here; with smoothing on, Update
        // moves it there.
        if (!smoothProgress)
        {
            _displayedProgress = _targetProgress;
            UpdateUI();
        }

        // Example: with 5 spots, the fifth counted event reaches the total and triggers Win.
        if (CleanedSpots >= TotalSpots) Win();
    }

    private void HandleBatteryDepleted()
    {
        if (State != LevelState.Playing) return;
        Lose();
    }

    // HUD обновляется только на событие, но animation в Update для плавности.
    private float _displayedProgress;
    private float _targetProgress;

    private void Update()
    {
        // Easing runs only when progressLabel is assigned; a lone slider is updated only by direct
        // UpdateUI calls.
        if (smoothProgress && progressLabel != null)
        {
            // Плавно тащим displayed к target.
            if (!Mathf.Approximately(_displayedProgress, _targetProgress))
            {
                // Each frame moves at most smoothSpeed × unscaled delta: 4 × 0.016 s ≈ 0.064,
                // about 6 percentage points.
                _displayedProgress = Mathf.MoveTowards(
                    _displayedProgress, _targetProgress,
                    smoothSpeed * Time.unscaledDeltaTime);
                UpdateUI();
            }
        }

        if (State == LevelState.Lost)
        {
            var kb = Keyboard.current;
            // Keyboard.current is null when no keyboard is connected.
            if (kb != null && kb[restartKey].wasPressedThisFrame)
                RestartLevel();
        }
    }

    private void UpdateUI(bool instant = false)
    {
        // instant overwrites any partly eased value with the real ratio.
        if (instant) _displayedProgress = Progress01;

        if (progressLabel != null)
        {
            // The text colour blends red into green by progress: at 0.5 it is about (0.65, 0.625,
            // 0.25).
            float pct = _displayedProgress * 100f;
            // Цвет: красный → оранжевый → жёлтый → зелёный
            Color c = Color.Lerp(new Color(1f, 0.25f, 0.2f), new Color(0.3f, 1f, 0.3f),
                                 _displayedProgress);
            progressLabel.text = string.Format(progressFormat, pct, ColorUtility.ToHtmlStringRGB(c));
        }

        if (slider != null)
        {
            slider.value = _displayedProgress;
        }
    }

    // -------------------------------------------------- Win -----------------
    private void Win()
    {
        // Reached from HandleCleaned and DebugForceWin; the guard stops a second win or a win
        // after a loss.
        if (State != LevelState.Playing) return;
        State = LevelState.Won;

        _displayedProgress = 1f;
        UpdateUI(true);

        if (winPanel != null) winPanel.SetActive(true);
        if (losePanel != null) losePanel.SetActive(false);

        if (winSound != null)
        {
            Camera cam = Camera.main;
            Vector3 at = cam != null ? cam.transform.position : Vector3.zero;
            // The clip plays at the main camera's position, or at the world origin if there is no
            // main camera.
            AudioSource.PlayClipAtPoint(winSound, at);
        }

        // Stopping the timer before PopulateWinStats means the stats use the final elapsed time.
        if (gameTimer != null) gameTimer.StopTimer();
        PopulateWinStats();

        // With timeScale at 0, Update still runs, so the progress easing (unscaled) and input
        // polling keep working.
        if (pauseOnEnd) Time.timeScale = 0f;

        Debug.Log("[LevelManager] Уровень пройден!");
    }

    private void PopulateWinStats()
    {
        string time = gameTimer != null ? gameTimer.GetFinalTime() : "--:--";
        if (timeText != null)     timeText.text     = string.Format(timeFormat, time);

        float dist = robot != null ? robot.TotalDistance : 0f;
        if (distanceText != null) distanceText.text = string.Format(distanceFormat, dist);

        float sec = gameTimer != null ? gameTimer.Elapsed : 0f;
        // Metres per second × 100 gives cm/s: 30 m in 60 s gives 50 cm/s. Below 0.01 s the value
        // is 0, which avoids huge or infinite results.
        float avg = sec > 0.01f ? (dist / sec) * 100f : 0f;
        if (avgSpeedText != null) avgSpeedText.text = string.Format(avgSpeedFormat, avg);

        int recharges = battery != null ? battery.RechargeCount : 0;
        if (rechargesText != null) rechargesText.text = string.Format(rechargesFormat, recharges);

        Debug.Log($"[LevelManager] Итоги: {time}, {dist:F1} м, {avg:F0} см/с, {recharges} подзарядок");
    }

    // -------------------------------------------------- Lose ----------------
    private void Lose()
    {
        // Reached from HandleBatteryDepleted and DebugForceLose.
        if (State != LevelState.Playing) return;
        State = LevelState.Lost;

        if (losePanel != null) losePanel.SetActive(true);
        if (winPanel  != null) winPanel.SetActive(false);

        if (loseSound != null)
        {
            Camera cam = Camera.main;
            Vector3 at = cam != null ? cam.transform.position : Vector3.zero;
            AudioSource.PlayClipAtPoint(loseSound, at);
        }

        if (gameTimer != null) gameTimer.StopTimer();
        if (pauseOnEnd) Time.timeScale = 0f;

        Debug.Log("[LevelManager] Поражение: батарея 0%. Нажми F для рестарта.");
    }

    // -------------------------------------------------- Restart ------------
    public void RestartLevel()
    {
        // При поражении — переключаем трек.
        var music = MusicPlayer.GetInstance();
        // State is read before the reload, so the track changes only when restarting after a loss.
        if (music != null && State == LevelState.Lost) music.NextTrack();

        // timeScale is global and stays the same across scene loads, so it must be reset or the
        // reloaded level would start paused.
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    // -------------------------------------------------- Помощь -------------
    public void ResumeTime() => Time.timeScale = 1f;

    /// <summary> Пересканировать пятна. Вызывается после генерации в рантайме. </summary>
    public void RefreshSpots()
    {
        // Recounts from scratch, including spots already clean, then snaps the display to the new
        // ratio.
        CollectSpots();
        _targetProgress = Progress01;
        UpdateUI(instant: true);
    }

    // -------------------------------------------------- Отладка ------------
    [ContextMenu("Debug: Log Spots")]
    private void DebugSpots()
    {
        // Rescanning here also resets CleanedSpots from each spot's IsClean.
        CollectSpots();
        Debug.Log($"Total: {TotalSpots}, Cleaned: {CleanedSpots}, Progress: {Progress01:P0}, State: {State}");
    }

    [ContextMenu("Debug: Clean All Spots")]
    private void DebugCleanAll()
    {
        // Scans only when no root is known; otherwise it uses the set from the last scan.
        if (dirtRoot == null) CollectSpots();
        if (_spots.Count == 0)
        {
            Debug.LogWarning("[Debug] Нет пятен");
            return;
        }
        var list = new List<DirtSpot>(_spots);
        foreach (var s in list)
        {
            // Skips destroyed and already-clean spots.
            if (s != null && !s.IsClean) s.Clean();
        }
        Debug.Log($"[Debug] Очищено {list.Count} пятен — триггер победы через естественный путь");
    }

    [ContextMenu("Debug: Force Win")]
    private void DebugForceWin()
    {
        if (State != LevelState.Playing) { Debug.LogWarning("[Debug] Уже не Playing"); return; }
        Win();
        Debug.Log("[Debug] Принудительная победа");
    }

    [ContextMenu("Debug: Force Lose")]
    private void DebugForceLose()
    {
        if (State != LevelState.Playing) { Debug.LogWarning("[Debug] Уже не Playing"); return; }
        Lose();
        Debug.Log("[Debug] Принудительное поражение");
    }

    [ContextMenu("Debug: Reset Level")]
    private void DebugReset()
    {
        // Goes through RestartLevel, so the music switches only if the level was lost.
        RestartLevel();
    }
}
