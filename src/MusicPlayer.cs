using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Простой фоновый плеер для игровой сцены: плейлист рандомизируется;
/// треки играют один за другим; после рестарта сцены продолжается текущий трек
/// (или перезапускается, или берётся следующий случайный).
///
/// Повесь на отдельный пустой объект (например "MusicPlayer") в сцене, где должна играть музыка.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
    // ===== Плейлист =====
    [Header("Плейлист")]
    public AudioClip[] tracks;

    // ===== Поведение воспроизведения =====
    [Header("Режим воспроизведения")]
    public bool loopEachTrack;

    /// <summary>
    /// Pauses of 0.01 s or less are ignored in OnTrackEnded, and the next track starts at once.
    /// </summary>
    [Min(0f)] public float pauseBetweenTracks = 0f;

    // ===== Что делать при рестарте сцены =====
    [Tooltip("Что делать при рестарте/смене сцены?")]
    public RestartBehavior onSceneRestart;

    public enum RestartBehavior
    {
        ContinueCurrentTrack, // продолжить тот же трек с того же момента (трек заново не пускать)
        RestartCurrentTrack,  // запустить тот же трек с начала
        NextRandomTrack       // следующий случайный трек (другой, если в списке ≥2)
    }

    public bool avoidSameTrackTwice = true;

    [Header("Громкость")]
    [Range(0f, 1f)] public float masterVolume = 0.5f;

    [Min(0f)] public float crossfadeDuration = 1.5f;

    [Header("Старт")]
    public bool playOnStart = true;

    public bool randomStart = true;

    // ===== Пауза =====
    [Header("Пауза игры")]
    public bool ignorePause = true;

    // ===== Живучесть между сценами =====
    [Header("Живучесть между сценами")]
    [Tooltip("Не уничтожать объект при загрузке новой сцены. true — музыка продолжается между уровнями.")]
    public bool persistBetweenScenes = true;

    // =========================================================================
    //  ВНУТРЕННЕЕ
    // =========================================================================

    static MusicPlayer s_instance;

    public int CurrentIndex { get; private set; } = -1;
    public AudioClip CurrentClip => _main.clip;
    public bool IsPlaying => _main.isPlaying;

    AudioSource _main;
    AudioSource _secondary;
    bool _crossfading;
    float _crossfadeTimer;
    float _targetVolume;
    float _pauseTimer;
    bool _waitingForNext;
    bool _initialized;

    // =========================================================================
    //  ЖИЗНЕННЫЙ ЦИКЛ
    // =========================================================================

    void Awake()
    {
        // Only a persisting player claims the static slot. A later duplicate destroys itself and
        // returns before its AudioSources are set up.
        if (persistBetweenScenes)
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            DontDestroyOnLoad(gameObject);
            // Only the persisting instance subscribes. OnDestroy unsubscribes only when this
            // object still holds the slot.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        _main = GetComponent<AudioSource>();
        _main.loop = loopEachTrack;
        _main.playOnAwake = false;
        // Both sources start silent. PlayTrack sets the real volume.
        _main.volume = 0f;

        // The second source is the fade-in target during a crossfade. When the fade ends, Update
        // swaps it with _main.
        _secondary = gameObject.AddComponent<AudioSource>();
        _secondary.loop = loopEachTrack;
        _secondary.playOnAwake = false;
        _secondary.volume = 0f;
    }

    void OnDestroy()
    {
        if (persistBetweenScenes && s_instance == this)
        {
            s_instance = null;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    void Start()
    {
        if (_initialized) return;
        _initialized = true;
        if (tracks == null || tracks.Length == 0) { Debug.LogWarning("[MusicPlayer] Плейлист пуст."); return; }
        // CurrentIndex below 0 means nothing has played yet.
        if (playOnStart && CurrentIndex < 0)
        {
            int idx = randomStart ? PickRandomIndex(-1) : 0;
            PlayTrack(idx, true);
        }
    }

    // =========================================================================
    //  SCENE LOAD
    // =========================================================================

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Дубликаты в новой сцене — удалить
        var all = Object.FindObjectsByType<MusicPlayer>(FindObjectsSortMode.None);
        // Players placed in the loaded scene with persistBetweenScenes off never remove themselves
        // in Awake, so they are destroyed here.
        foreach (var p in all)
        {
            if (p == this) continue;
            Destroy(p.gameObject);
        }

        // После рестарта
        switch (onSceneRestart)
        {
            case RestartBehavior.ContinueCurrentTrack:
                // Ничего не трогаем — продолжается, что играет. Если ничего не играло — ждём play.
                break;

            case RestartBehavior.RestartCurrentTrack:
                // The range check also covers CurrentIndex -1, so nothing starts if no track has
                // played.
                if (CurrentIndex >= 0 && CurrentIndex < tracks.Length)
                {
                    _main.time = 0f;
                    if (!_main.isPlaying) _main.Play();
                }
                break;

            case RestartBehavior.NextRandomTrack:
                NextTrack();
                break;
        }
    }

    void Update()
    {
        // Unscaled time keeps fades and pauses running while Time.timeScale is 0.
        float dt = ignorePause ? Time.unscaledDeltaTime : Time.deltaTime;

        // Плавный переход
        if (_crossfading)
        {
            _crossfadeTimer += dt;
            // A duration near zero jumps t to 1, which avoids dividing by zero and finishes the
            // fade in one frame.
            float t = crossfadeDuration > 0.001f ? Mathf.Clamp01(_crossfadeTimer / crossfadeDuration) : 1f;
            // _main fades from full down to 0 while _secondary rises to the target. Example:
            // target 1, master 0.5, t 0.4 gives 0.3 and 0.2.
            _main.volume = Mathf.Lerp(1f, 0f, t) * masterVolume;
            _secondary.volume = Mathf.Lerp(0f, _targetVolume, t) * masterVolume;

            if (t >= 1f)
            {
                // The old source is stopped, then the swap makes the new track _main and leaves
                // the old source free for the next fade.
                _main.Stop();
                (_main, _secondary) = (_secondary, _main);
                _main.volume = _targetVolume * masterVolume;
                _crossfading = false;
            }
            // Returning here skips the end-of-track check until the fade is over.
            return;
        }

        // Пауза между треками
        if (_waitingForNext)
        {
            _pauseTimer -= dt;
            if (_pauseTimer <= 0f)
            {
                _waitingForNext = false;
                PlayTrack(PickRandomIndex(CurrentIndex), true);
            }
            return;
        }

        // Плавное возвращение громкости, если случайно ушла в 0
        if (_main.isPlaying && _main.volume < masterVolume * _targetVolume - 0.001f)
            _main.volume = Mathf.MoveTowards(_main.volume, masterVolume * _targetVolume, dt * 2f);

        // Конец трека (если не loopEachTrack — запускаем следующий)
        if (!loopEachTrack && _main.isPlaying && !_main.loop && _main.time >= _main.clip.length - 0.05f)
            OnTrackEnded();
    }

    // =========================================================================
    //  ПУБЛИЧНЫЙ API
    // =========================================================================

    public void PlayTrack(int index, bool instant = false)
    {
        if (tracks == null || tracks.Length == 0) return;
        if (index < 0 || index >= tracks.Length) return;
        if (tracks[index] == null) return;

        CurrentIndex = index;
        // A track always plays at full target. Only StopMusic sets the target to 0.
        _targetVolume = 1f;

        // Switch instantly when fading is off, when it is requested, or when nothing is playing to
        // fade from.
        if (crossfadeDuration <= 0.001f || instant || !_main.isPlaying)
        {
            _main.Stop();
            _main.clip = tracks[index];
            _main.loop = loopEachTrack;
            _main.time = 0f;
            _main.volume = masterVolume * _targetVolume;
            _main.Play();
            _crossfading = false;
            _secondary.Stop();
            return;
        }

        _secondary.Stop();
        _secondary.clip = tracks[index];
        _secondary.loop = loopEachTrack;
        _secondary.time = 0f;
        _secondary.volume = 0f;
        _secondary.Play();
        _crossfadeTimer = 0f;
        _crossfading = true;
    }

    public void NextTrack()
    {
        PlayTrack(PickRandomIndex(CurrentIndex));
    }

    public void StopMusic(bool fadeOut = true)
    {
        if (fadeOut && crossfadeDuration > 0.001f)
        {
            // This reuses the crossfade branch of Update with a zero target, so at its end the
            // sources are swapped as after a track change. A track fading in is stopped, so it
            // does not play on silently as _main.
            _secondary.Stop();
            _targetVolume = 0f;
            _crossfading = true;
            _crossfadeTimer = 0f;
            return;
        }
        _main.Stop();
        _secondary.Stop();
        _main.volume = 0f;
        _secondary.volume = 0f;
        _crossfading = false;
    }

    public void PauseMusic() { _main.Pause(); }
    public void ResumeMusic() { _main.UnPause(); }

    public void SetMasterVolume(float v)
    {
        masterVolume = Mathf.Clamp01(v);
        // During a crossfade, Update recomputes both volumes from masterVolume every frame.
        if (!_crossfading) _main.volume = masterVolume * _targetVolume;
    }

    // =========================================================================
    //  INTERNAL
    // =========================================================================

    int PickRandomIndex(int excludeIndex)
    {
        if (tracks == null || tracks.Length == 0) return -1;

        // A single track is returned even if it equals excludeIndex.
        if (tracks.Length == 1) return 0;

        int result = 0;
        // защита от бесконечного цикла, если все треки null
        int safety = 32;
        while (true)
        {
            // Random.Range with int arguments excludes the upper bound, so the result is
            // 0..Length-1.
            result = Random.Range(0, tracks.Length);
            safety--;
            if (avoidSameTrackTwice && result == excludeIndex) continue;
            if (tracks[result] != null || safety <= 0) break;
        }
        return result;
    }

    void OnTrackEnded()
    {
        if (pauseBetweenTracks > 0.01f)
        {
            // Stopping the source keeps the end-of-track check from firing again while the pause
            // runs.
            _main.Stop();
            _waitingForNext = true;
            _pauseTimer = pauseBetweenTracks;
            return;
        }
        PlayTrack(PickRandomIndex(CurrentIndex));
    }

    // =========================================================================
    //  СТАТИЧЕСКИЙ ДОСТУП
    // =========================================================================

    public static MusicPlayer GetInstance() => s_instance;
}
