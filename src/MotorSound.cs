using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Звук мотора робота.
/// Звук работает ТОЛЬКО пока уровень идёт (LevelManager.IsPlaying).
/// После победы или поражения мотор молчит — даже если робот ещё катается по инерции.
///
/// Под капотом:
///   - громкость и питч растут от скорости робота;
///   - мотор считается запущенным по вводу (W/S/стрелки) или по скорости выше порога;
///   - плавный fade через exponential smoother (работает одинаково независимо от FPS);
///   - на Stop — fade-out до тишины, затем звук останавливается.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MotorSound : MonoBehaviour
{
    [Header("Источники")]
    public RobotController robot;
    [Tooltip("Скрипт LevelManager. Когда State != Playing — звук глушится.")]
    public LevelManager levelManager;

    [Header("Звук")]
    public AudioClip motorClip;

    [Header("Порог движения")]
    [Min(0f)]
    public float movingThreshold = 0.05f;

    [Tooltip("Звук запускается по нажатию W/S даже если скорость ещё 0 (в момент старта).")]
    public bool triggerByInput = true;

    [Range(0f, 1f)] public float maxVolume = 0.7f;
    [Header("Громкость / питч")]
    public float minVolume = 0f;
    public float minPitch = 0.9f;
    public float maxPitch = 1.1f;
    public float speedForMaxVolume = 1.2f;

    [Header("Плавность")]
    [Range(0.1f, 20f)]
    public float volumeSmooth = 6f;

    public bool fadeOutOnStop = true;

    private AudioSource _audio;
    private bool _wasPlaying;

    // ------------------------------------------------------------------ lifecycle

    private void Awake()
    {
        _audio = GetComponent<AudioSource>();
        // robot defaults to a RobotController on the same object.
        if (robot == null)         robot = GetComponent<RobotController>();
        if (levelManager == null)  levelManager = FindFirstObjectByType<LevelManager>();
        _audio.clip         = motorClip;
        _audio.loop         = true;
        _audio.playOnAwake  = false;
        // The clip starts silent and plays only once motion is detected.
        _audio.volume       = 0f;
    }

    // ------------------------------------------------------------------ update

    private void Update()
    {
        if (robot == null || _audio.clip == null)
        {
            return;
        }

        // -------- Звук только в active-геймплее --------
        // Когда уровень не идёт — мотор сразу полностью молчит,
        // даже если робот ещё докатывает по инерции.
        if (levelManager != null && !levelManager.IsPlaying)
        {
            // The level end stops the sound at once with no fade. Clearing _wasPlaying lets a
            // later Playing state start the clip again.
            if (_wasPlaying || _audio.isPlaying)
            {
                _audio.Stop();
                _audio.volume = 0f;
                _wasPlaying   = false;
            }
            return;
        }

        float speed = robot.CurrentSpeed;

        // Keyboard.current может быть null (клавиатуры нет).
        bool pressed = false;
        if (triggerByInput)
        {
            var kb = Keyboard.current;
            if (kb != null)
            {
                pressed = kb.wKey.isPressed || kb.sKey.isPressed
                       || kb.upArrowKey.isPressed || kb.downArrowKey.isPressed;
            }
        }
        // A held key counts as moving even at zero speed, so the sound starts before the robot
        // accelerates.
        bool moving = pressed || speed > movingThreshold;

        if (moving && !_wasPlaying)
        {
            // Each start plays the clip from the beginning.
            _audio.time = 0f;
            _audio.Play();
            _wasPlaying = true;
        }

        // --- Плавная громкость ---
        // 1. Считаем целевую громкость и питч.
        // 2. Просачиваем их через exponential smoother (не зависит от FPS).
        const float SILENCE_THRESHOLD = 0.01f;
        // Example: speed 0.6 with speedForMaxVolume 1.2 gives t 0.5, volume 0.35 and pitch 1.0
        // with the defaults.
        float t = Mathf.Clamp01(speed / Mathf.Max(speedForMaxVolume, 0.01f));
        float targetVol   = moving ? Mathf.Lerp(minVolume, maxVolume, t) : 0f;
        // Pitch follows speed even while the volume fades to 0.
        float targetPitch = Mathf.Lerp(minPitch, maxPitch, t);

        // Exponential lerp: 1 - exp(-k*dt). Tween не зависит от framerate.
        float smooth = 1f - Mathf.Exp(-volumeSmooth * Time.unscaledDeltaTime);
        _audio.volume = Mathf.Lerp(_audio.volume, targetVol, smooth);
        _audio.pitch  = Mathf.Lerp(_audio.pitch,  targetPitch, smooth);

        // --- Stop: после fade-out (или сразу, если fade выключен) останавливаем звук.
        if (!moving && _wasPlaying)
        {
            bool silent = _audio.volume <= SILENCE_THRESHOLD;
            // With fade on, the sound stops only once the volume reaches 0.01 or below.
            if (!fadeOutOnStop || silent)
            {
                _audio.Stop();
                _audio.volume = 0f;
                _wasPlaying   = false;
            }
        }
    }
}
