/*
 * Keeps the robot's charge and drains it every frame at a rate blended between idle and move
 * drain, weighted by how fast the robot moves compared with its reference speed. When a drain
 * brings charge down to the emergency threshold, the charge is held there and a countdown runs in
 * place of draining. When the countdown expires, charge drops to zero and OnDepleted fires.
 * Charge, which ChargingStation calls, raises the level and ends emergency once it climbs above
 * the threshold. Every change raises OnChanged, and UpdateLowState turns low-charge crossings into
 * single OnLow or OnRecovered events.
 */
using System;
using UnityEngine;

/// <summary>
/// Батарея на объекте пылесоса. Тратит заряд пропорционально реально пройденному пути,
/// даёт HUD укомплектованные события и аварийный режим (последние N секунд с ошибкой).
/// </summary>
public class Battery : MonoBehaviour
{
    [Tooltip("Откуда брать MaxCharge и расход. Если пусто — ищется на этом же объекте.")]
    public VacuumStats stats;

    [Tooltip("Резервная опорная скорость, если stats не назначен, м/с.")]
    public float fallbackFullSpeedRef = 4f;

    [Tooltip("Тратить заряд, когда робот стоит?")]
    public bool drainWhenIdle = true;

    public event Action<float, float> OnChanged;
    public event Action OnDepleted;
    public event Action OnLow;
    public event Action OnRecovered;

    /// <summary>Событие: начался аварийный режим.</summary>
    public event Action OnEmergencyStarted;
    /// <summary>Событие: аварийный режим завершился.</summary>
    public event Action OnEmergencyEnded;

    [Header("Аварийный режим (последние 5 секунд)")]
    [Tooltip("Порог срабатывания. 0.01 = на 1% заряда.")]
    [Range(0.001f, 0.1f)]
    public float emergencyThreshold01 = 0.01f;

    [Tooltip("Сколько секунд робот ещё работает после срабатывания.")]
    [Min(0.5f)]
    public float emergencyDuration = 5f;

    public float Current { get; private set; }
    public float Max => stats ? stats.MaxCharge : 100f;
    public float Normalized => Max > 0f ? Current / Max : 0f;
    public bool IsEmpty => Current <= 0.001f;
    [Range(0f, 1f)] public float lowThreshold = 0.2f;
    public bool IsLow => Normalized <= lowThreshold;

    public bool IsInEmergency { get; private set; }
    public float EmergencyTimeLeft => IsInEmergency ? Mathf.Max(0f, emergencyDuration - _emergencyTimer) : 0f;

    // Общая статистика за уровень: сколько раз перезаряжался и сколько добавил энергии.
    public int RechargeCount { get; private set; }
    public float TotalEnergyCharged { get; private set; }

    private bool _wasLow;
    private bool _emergencyActive;
    private float _emergencyTimer;
    private RobotController _robot;

    private void Awake()
    {
        // Stats are resolved here so that Max is already correct when Current is filled to it just
        // below.
        if (!stats) stats = GetComponent<VacuumStats>();
        _robot = GetComponent<RobotController>();
        Current = Max;
    }

    private void Start()
    {
        OnChanged?.Invoke(Current, Max);
        // This subscription lets a capacity change clamp Current, and OnDestroy removes it.
        if (stats) stats.OnStatsChanged += HandleStatsChanged;
    }

    private void OnDestroy()
    {
        if (stats) stats.OnStatsChanged -= HandleStatsChanged;
    }

    private void Update()
    {
        // Once empty, nothing runs here, and only Charge can bring the battery back.
        if (IsEmpty) return;

        // Если мы уже в аварийном режиме — обратный отсчёт, заряд не тратим.
        if (_emergencyActive)
        {
            _emergencyTimer += Time.deltaTime;
            if (_emergencyTimer >= emergencyDuration)
            {
                _emergencyActive = false;
                IsInEmergency = false;
                // Charge stayed pinned at the threshold during the countdown and reaches zero only
                // here.
                Current = 0f;           
                OnChanged?.Invoke(Current, Max);
                OnEmergencyEnded?.Invoke();
                UpdateLowState();
                OnDepleted?.Invoke();
            }
            return;
        }

        float speed = _robot ? Mathf.Abs(_robot.CurrentSpeed) : 0f;
        float refSpeed = stats ? Mathf.Max(stats.ForwardSpeed, 0.01f) : Mathf.Max(fallbackFullSpeedRef, 0.01f);
        // Example: a speed of 2 against a ForwardSpeed of 4 gives motion01 0.5, and with IdleDrain
        // 1 and MoveDrain 3 the Lerp below gives 2 units per second.
        float motion01 = Mathf.Clamp01(speed / refSpeed);

        float idle  = stats ? stats.IdleDrain : 0f;
        float move  = stats ? stats.MoveDrain : 0f;
        if (_robot != null && _robot.IsBoosting)
        {
            // Boost scales only the moving end of the blend, so a boosting robot that stands still
            // still drains at the idle rate.
            move *= stats ? stats.boostDrainMultiplier : 2.5f;
        }

        float basePerSec = Mathf.Lerp(drainWhenIdle ? idle : 0f, move, motion01);
        if (basePerSec > 0f) Drain(basePerSec * Time.deltaTime);
    }

    public void Drain(float amount)
    {
        if (amount <= 0f) return;
        if (_emergencyActive) return;

        Current = Mathf.Max(0f, Current - amount);

        float threshold = Max * emergencyThreshold01;
        if (Current <= threshold)
        {
            // With Max 100 and a threshold of 0.01, a drain that lands at 0.4 is raised back to 1,
            // and the countdown starts from zero.
            Current = threshold;
            _emergencyActive = true;
            IsInEmergency = true;
            _emergencyTimer = 0f;
            OnEmergencyStarted?.Invoke();
        }

        OnChanged?.Invoke(Current, Max);
        UpdateLowState();
        if (IsEmpty) OnDepleted?.Invoke();
    }

    public void Charge(float amount)
    {
        if (amount <= 0f) return;

        Current = Mathf.Min(Max, Current + amount);
        // The requested amount is counted here, including any part cut off by the Max clamp.
        TotalEnergyCharged += amount;

        // Emergency ends only when charge rises strictly above the threshold.
        if (_emergencyActive && Current > Max * emergencyThreshold01)
        {
            _emergencyActive = false;
            IsInEmergency = false;
            _emergencyTimer = 0f;
            OnEmergencyEnded?.Invoke();
        }

        OnChanged?.Invoke(Current, Max);
        UpdateLowState();
    }

    public void ChargeFull()   => Charge(Max);

    public void RegisterRecharge() => RechargeCount++;

    private void UpdateLowState()
    {
        bool low = IsLow;
        // _wasLow starts false, so the first update made while the battery is already low still
        // raises OnLow.
        if (low && !_wasLow) OnLow?.Invoke();
        else if (!low && _wasLow) OnRecovered?.Invoke();
        _wasLow = low;
    }

    private void HandleStatsChanged()
    {
        // A lowered MaxCharge pulls Current down to the new capacity, and a raised one leaves
        // Current as it is.
        Current = Mathf.Min(Current, Max);
        OnChanged?.Invoke(Current, Max);
    }
}
