using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Зарядная станция на уровне. Триггер вокруг дока: пока пылесос внутри — Battery.Charge().
///
/// Поведение:
/// - Триггер ловит робота по <see cref="Battery"/> на нём или его родителях (он на корне
///   в архитектуре этого проекта).
/// - Визуал станции (свет, эффект) меняется, когда робот внутри.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ChargingStation : MonoBehaviour
{
    [Header("Скорость зарядки")]
    [Tooltip("За сколько секунд заряжается с 0% до 100%.")]
    [Min(0.5f)]
    public float timeToFullCharge = 10f;

    // true — фиксированная скорость (100 ед. за timeToFullCharge), false — вся ёмкость батареи за timeToFullCharge.
    public bool useAbsoluteRate = true;

    [Header("Визуал (опционально)")]
    public Light stationLight;                  // засветка дока
    public Color idleLightColor = new Color(0.4f, 0.6f, 1f, 1f);
    public Color chargeLightColor = new Color(0.2f, 1f, 0.3f, 1f);
    public float idleLightIntensity = 0.6f;
    public float chargeLightIntensity = 2f;
    public ParticleSystem chargeFx;             // частицы энергии во время зарядки
    public AudioSource chargeSound;             // цикл-звук зарядки

    [Header("Поведение")]
    public bool lockMovementWhileCharging;      // true — нельзя сбежать до полного заряда
    [Range(0f, 1f)]
    public float lockReleaseCharge = 0.5f;      // release ≥ это % — больше не блокируем

    // --- State ---
    public bool IsCharging { get; private set; }
    public Battery CurrentRobot { get; private set; }

    private float _chargePerSec;
    private Collider _trigger;
    // One entry per robot collider inside the trigger.
    private readonly List<Battery> _inside = new List<Battery>();

    private void Awake()
    {
        _trigger = GetComponent<Collider>();
        // Forced to a trigger so the robot drives into the dock instead of colliding with it.
        _trigger.isTrigger = true;
        // Fixed once in Awake. Example: 10 s gives 10 units per second, so a 200-capacity battery
        // needs 20 s in absolute mode.
        _chargePerSec = 100f / Mathf.Max(timeToFullCharge, 0.5f);
        ApplyIdleVisual();
    }

    private void OnTriggerEnter(Collider other)
    {
        var b = other.GetComponentInParent<Battery>();
        if (b == null) return;
        _inside.Add(b);
        // A second collider of the same robot does not count another recharge. A different battery
        // entering takes over the station from the current one.
        if (b == CurrentRobot) return;
        // Подзарядку считаем, только если батарея не полная.
        if (b.Normalized < 0.99f) b.RegisterRecharge();
        CurrentRobot = b;
        IsCharging = true;
        ApplyChargeVisual();
    }

    private void OnTriggerExit(Collider other)
    {
        var b = other.GetComponentInParent<Battery>();
        // Only the tracked battery's last collider leaving ends charging; others leaving are ignored.
        if (b == null || !_inside.Remove(b) || b != CurrentRobot || _inside.Contains(b)) return;
        // A robot still docked gets the station back.
        CurrentRobot = _inside.Count > 0 ? _inside[0] : null;
        if (CurrentRobot != null) return;
        IsCharging = false;
        ApplyIdleVisual();
    }

    private void Update()
    {
        if (CurrentRobot == null)
        {
            if (IsCharging) // на случай, если OnTriggerExit не сработал (телепорт и т.п.)
            {
                IsCharging = false;
                ApplyIdleVisual();
            }
            return;
        }

        // A full battery skips Charge, so OnChanged is not raised every frame while docked.
        if (CurrentRobot.Normalized >= 1f) return;

        // В режиме useAbsoluteRate — фиксированная скорость: 100 ед. за timeToFullCharge секунд.
        // Иначе — заряжаем всю ёмкость за timeToFullCharge секунд.
        float add;
        if (useAbsoluteRate)
        {
            add = _chargePerSec * Time.deltaTime;
        }
        else
        {
            // Relative mode reads Max and timeToFullCharge each frame, so capacity changes apply
            // at once.
            add = (CurrentRobot.Max / Mathf.Max(timeToFullCharge, 0.5f)) * Time.deltaTime;
        }
        CurrentRobot.Charge(add);
    }

    private void ApplyIdleVisual()
    {
        if (stationLight != null)
        {
            stationLight.color = idleLightColor;
            stationLight.intensity = idleLightIntensity;
        }
        if (chargeFx != null) chargeFx.Stop();
        if (chargeSound != null) chargeSound.Stop();
    }

    private void ApplyChargeVisual()
    {
        if (stationLight != null)
        {
            stationLight.color = chargeLightColor;
            stationLight.intensity = chargeLightIntensity;
        }
        if (chargeFx != null && !chargeFx.isPlaying) chargeFx.Play();
        if (chargeSound != null && !chargeSound.isPlaying) chargeSound.Play();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.2f, 1f, 0.3f, 0.4f);
        var col = GetComponent<Collider>();
        if (col is BoxCollider box)
        {
            Gizmos.DrawCube(transform.position + box.center, box.size);
            return;
        }
        if (col is SphereCollider sph)
        {
            Gizmos.DrawSphere(transform.position + sph.center, sph.radius);
        }
    }
}
