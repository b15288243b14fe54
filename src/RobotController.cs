using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Движение и поворот робота-пылесоса.
///
/// ДВИЖЕНИЕ ПОЛНОСТЬЮ В ЗАВИСИМОСТИ ОТ ТЮНИНГА:
///   ускорение  ↔ timeToMaxSpeed   — сколько секунд до полного хода;
///   торможение ↔ timeToStop       — насколько резко тормозит;
///   потеря скорости ↔ turnSpeedLossByDegPerSec / maxTurnSpeedLossFactor — скорость на вираже падает.
/// Макс. скорости заданы в паспорте (см. VacuumStats).
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class RobotController : MonoBehaviour
{
    // =========================================================================
    //  ТЮНИНГ — СМЕНА ХАРАКТЕРИСТИК. Меняешь паспорт — меняется езда (при движении).
    // =========================================================================

    [Header("Источник характеристик")]
    public VacuumStats stats;

    [Header("Резерв (если stats не назначен)")]
    public float fallbackForwardSpeed = 0.7f;
    /// <summary>
    /// Used only when stats is not assigned.
    /// </summary>
    public float fallbackBackwardSpeed = 0.42f;

    [Header("Разгон / торможение")]
    [Min(0.05f)] public float timeToMaxSpeed = 2f;
    [Min(0.05f)] public float timeToStop = 0.4f;

    [Header("Ускорение (Shift)")]
    [Min(1f)] public float boostSpeedMultiplier = 1.7f;
    [Min(0.05f)] public float boostTimeToMaxSpeed = 1.2f;

    [Header("Потеря скорости при поворотах")]
    public float turnRateThreshold = 120f;
    public float maxTurnRate = 600f;
    /// <summary>
    /// 0.35 means that at full penalty the target speed is cut to 65%.
    /// </summary>
    [Range(0f, 0.9f)] public float maxTurnSpeedLossFactor = 0.35f;
    [Min(0.5f)] public float turnPenaltyRecoveryRate = 3f;

    [Header("Поворот мышью")]
    [Min(0f)] public float mouseSensitivity = 500f;
    [Range(0f, 30f)] public float turnSmoothing = 12f;

    [Header("Поворот клавишами (A/D)")]
    public bool keyboardTurn = true;
    [Min(30f)] public float keyboardTurnSpeedDegPerSec = 240f;

    [Header("Прочее")]
    public float gravity = -20f;
    public bool lockCursor = true;

    [Header("Заряд")]
    public Battery battery;
    [Range(0f, 0.5f)] public float boostMinCharge01 = 0f;

    public bool stopAtZeroCharge = true;

    // =========================================================================
    //  ВНУТРЕННЕЕ
    // =========================================================================

    CharacterController _controller;
    float _verticalVelocity;
    /// <summary>
    /// Signed speed, so reversing passes through 0 under the same acceleration rules.
    /// </summary>
    float _currentForwardSpeed;   // подписная (+ вперёд, − назад)

    // Потеря скорости от поворота
    float _yawDeltaThisFrame;
    float _smoothedMouseDelta;
    float _turnPenalty01;         // 0..1

    // Публичные геттеры
    public float CurrentSpeed => Mathf.Abs(_currentForwardSpeed);
    public float CurrentSpeedCmPerSec => CurrentSpeed * 100f;
    public bool IsMoving => CurrentSpeed > 0.01f;
    public bool IsBoosting { get; private set; }
    public bool IsDead { get; private set; }

    /// <summary>0 = идеально, 1 = макс. потеря скорости от поворота.</summary>
    public float TurnPenalty01 => _turnPenalty01;

    /// <summary>Суммарно пройденная дистанция — для статистики в HUD.</summary>
    public float TotalDistance { get; private set; }
    Vector3 _lastPosition;

    void Awake()
    {
        _controller = GetComponent<CharacterController>();
        if (battery == null) battery = GetComponent<Battery>();
    }

    void OnEnable()
    {
        // Locks the cursor whenever the robot is enabled, as OnDisable frees it.
        if (lockCursor)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    void Start()
    {
        _lastPosition = transform.position;
    }

    void Update()
    {
        // Пустая батарея — робот стоит на месте (если stopAtZeroCharge)
        if (stopAtZeroCharge && battery != null && battery.IsEmpty)
        {
            IsDead = true;
            HandleDead();
            return;
        }
        // IsDead clears as soon as the battery is no longer empty.
        IsDead = false;

        HandleRotation();
        HandleMovement();

        // Сброс за кадр — чтобы при остановке penalty восстанавливалась
        _yawDeltaThisFrame = 0f;
    }

    void LateUpdate()
    {
        // This measures real displacement after collisions and gravity, not the commanded speed.
        TotalDistance += Vector3.Distance(transform.position, _lastPosition);
        _lastPosition = transform.position;
    }

    // -------------------------------------------------------------------------

    void HandleRotation()
    {
        float yaw = 0f;

        // Мышь
        var mouse = Mouse.current;
        if (mouse != null)
        {
            // Mouse delta is motion per frame, so mouse yaw is not scaled by deltaTime. Keyboard
            // yaw is given per second and is scaled.
            float rawDelta = mouse.delta.ReadValue().x;

            // Сглаживание рывков мыши
            _smoothedMouseDelta = turnSmoothing <= 0.01f
                ? rawDelta
                : Mathf.Lerp(_smoothedMouseDelta, rawDelta, 1f - Mathf.Exp(-turnSmoothing * Time.deltaTime));

            // Example: a smoothed delta of 4 × 500 × 0.01 gives 20° this frame.
            yaw += _smoothedMouseDelta * mouseSensitivity * 0.01f;
        }

        // A / D / стрелки — постоянный yaw, без порога
        if (keyboardTurn)
        {
            var kb = Keyboard.current;
            if (kb != null)
            {
                float dir = 0f;
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) dir -= 1f;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) dir += 1f;
                if (Mathf.Abs(dir) > 0.01f)
                    yaw += dir * keyboardTurnSpeedDegPerSec * Time.deltaTime;
            }
        }

        if (Mathf.Abs(yaw) > 0.0001f)
        {
            transform.Rotate(0f, yaw, 0f, Space.Self);
            // The absolute value is summed, so fast left-right wiggling still counts as turning.
            _yawDeltaThisFrame += Mathf.Abs(yaw);
        }
    }

    // -------------------------------------------------------------------------

    void HandleMovement()
    {
        // Намерение по оси — ТОЛЬКО кнопки. W/↑ вперёд, S/↓ назад, оба → 0.
        var kb = Keyboard.current;
        float f = 0f;
        bool shift = false;
        if (kb != null)
        {
            if (kb.wKey.isPressed || kb.upArrowKey.isPressed) f += 1f;
            if (kb.sKey.isPressed || kb.downArrowKey.isPressed) f -= 1f;
            shift = kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed;
        }

        // A threshold near 0 or no battery means boost is always allowed.
        bool canBoost = boostMinCharge01 <= 0.001f || battery == null || battery.Normalized > boostMinCharge01;
        bool boost = shift && f > 0f && canBoost; // boost только вперёд
        IsBoosting = boost;

        // Цели скорости — только паспорт, без затухания от заряда
        float fwdSpeed = stats != null ? stats.ForwardSpeed : fallbackForwardSpeed;
        float bwdSpeed = stats != null ? stats.BackwardSpeed : fallbackBackwardSpeed;
        float fwdActual = boost ? fwdSpeed * boostSpeedMultiplier : fwdSpeed;

        // Цель по оси
        float targetForward = f > 0f ? fwdActual : (f < 0f ? -bwdSpeed : 0f);

        // Потеря скорости на поворотах: скорость поворота (град/с) из последнего кадра
        float degPerSec = _yawDeltaThisFrame / Mathf.Max(Time.deltaTime, 1e-5f);
        // InverseLerp clamps to 0..1. With 120..600, turning at 360°/s gives 0.5.
        float lossT = Mathf.InverseLerp(turnRateThreshold, maxTurnRate, degPerSec);

        // Восстановление штрафа — плавно, без резкого скачка
        _turnPenalty01 = Mathf.MoveTowards(_turnPenalty01, lossT,
            turnPenaltyRecoveryRate * Time.deltaTime);

        // Example: a target of 0.7 with penalty 1 and factor 0.35 gives 0.455.
        float adjustedTarget = targetForward * (1f - _turnPenalty01 * maxTurnSpeedLossFactor);

        // Ускорение / торможение — ТОЛЬКО из timeToMaxSpeed / timeToStop + boost отдельно.
        // При отпускании клавиш цель = 0 → торможение timeToStop (затухание только через эти параметры).
        float accel;
        // Braking uses the larger top speed, so timeToStop bounds the stop time in either
        // direction. Example: 0.7 / 0.4 = 1.75 m/s².
        if (Mathf.Abs(targetForward) < 0.01f)
            accel = Mathf.Max(fwdSpeed, bwdSpeed) / Mathf.Max(timeToStop, 0.05f);
        else if (targetForward < 0f)
            accel = bwdSpeed / Mathf.Max(timeToMaxSpeed, 0.05f);
        else // движение вперёд
        {
            float accelTime = boost ? boostTimeToMaxSpeed : timeToMaxSpeed;
            // The rate is based on the unpenalized target. Example: boost 0.7 × 1.7 = 1.19 over
            // 1.2 s is about 0.99 m/s².
            accel = fwdActual / Mathf.Max(accelTime, 0.05f);
        }

        // MoveTowards never overshoots, so the speed settles exactly on the target.
        _currentForwardSpeed = Mathf.MoveTowards(_currentForwardSpeed, adjustedTarget, accel * Time.deltaTime);

        // Движение
        Vector3 motion = transform.forward * _currentForwardSpeed;

        // Лёгкое прижимание к полу
        if (_controller.isGrounded && _verticalVelocity < 0f)
            _verticalVelocity = -2f;
        // Resetting to -2 rather than 0 keeps the controller pressed to the floor, so isGrounded
        // stays true. Gravity is added every frame.
        _verticalVelocity += gravity * Time.deltaTime;

        // Horizontal and vertical motion go in one Move call, so collisions resolve them together.
        _controller.Move((motion + Vector3.up * _verticalVelocity) * Time.deltaTime);
    }

    void HandleDead()
    {
        // With no charge, speed drops to 0 at once, with no braking curve. Gravity still applies.
        _currentForwardSpeed = 0f;
        IsBoosting = false;

        if (_controller.isGrounded && _verticalVelocity < 0f)
            _verticalVelocity = -2f;
        _verticalVelocity += gravity * Time.deltaTime;

        _controller.Move(Vector3.up * _verticalVelocity * Time.deltaTime);
    }

    void OnDisable()
    {
        // Frees the cursor whenever the robot is disabled.
        if (lockCursor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
