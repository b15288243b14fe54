using UnityEngine;

/// <summary>
/// Одна ступень прокачки: скорость движения и расход батареи.
/// </summary>
[System.Serializable]
public class VacuumLevelConfig
{
    [Tooltip("Максимальная скорость вперёд, см/с.")]
    public float forwardSpeedCmPerSec = 70f;
    [Tooltip("Расход заряда при простое, %/с.")]
    public float idleDrainPerSec = 0.5f;
    [Tooltip("Расход заряда на полной скорости, %/с.")]
    public float moveDrainPerSec = 4f;
}

/// <summary>
/// Хранит уровень пылесоса из прокачки и отдаёт актуальные параметры по уровню.
/// Для механики "прокачиваешь - ездишь быстрее" и "прокачиваешь - дольше работает батарея".
/// </summary>
public class VacuumStats : MonoBehaviour
{
    [Header("Конфигурация по уровням")]
    [Tooltip("Уровень 1 = индекс 0. Максимум в списке = максимальный уровень.")]
    [SerializeField] private VacuumLevelConfig[] levels = new VacuumLevelConfig[]
    {
        new VacuumLevelConfig { forwardSpeedCmPerSec = 70f, idleDrainPerSec = 0.5f, moveDrainPerSec = 4f },
        new VacuumLevelConfig { forwardSpeedCmPerSec = 80f, idleDrainPerSec = 0.45f, moveDrainPerSec = 3.4f },
        new VacuumLevelConfig { forwardSpeedCmPerSec = 90f, idleDrainPerSec = 0.4f, moveDrainPerSec = 2.8f },
        new VacuumLevelConfig { forwardSpeedCmPerSec = 105f, idleDrainPerSec = 0.35f, moveDrainPerSec = 2.2f },
        new VacuumLevelConfig { forwardSpeedCmPerSec = 120f, idleDrainPerSec = 0.3f, moveDrainPerSec = 1.6f }
    };

    [Header("Общие настройки")]
    [Tooltip("Скорость назад как доля от скорости вперёд.")]
    [SerializeField, Range(0.1f, 1f)] private float backwardSpeedFactor = 0.6f;

    [Header("Ускорение (Shift)")]
    [Tooltip("Во сколько раз растёт расход батареи при boost. 2.5 = в 2.5 раза.")]
    [Min(1f)]
    public float boostDrainMultiplier = 2.5f;

    [Header("Уровень")]
    [SerializeField, Min(1)] private int level = 1;

    /// <summary>
    /// Both the divisor for speeds and the full charge: level 1 gives 70 / 100 = 0.7 forward and 42
    /// / 100 = 0.42 backward.
    /// </summary>
    private const float MAX_CHARGE = 100f;

    public int Level { get { return level; } }
    public int MaxLevel { get { return levels == null ? 0 : levels.Length; } }

    private VacuumLevelConfig Current
    {
        get
        {
            // With no list, a fresh config with the class defaults (70 cm/s, 0.5 and 4 %/s) is
            // returned on each call and never stored.
            if (levels == null || levels.Length == 0) return new VacuumLevelConfig();
            // Index is level minus one, clamped into the list: level 7 with five entries reads
            // index 4, so a stale serialized level still finds a config.
            int i = Mathf.Clamp(level - 1, 0, levels.Length - 1);
            return levels[i];
        }
    }

    /// <summary>Скорость вперёд в см/с (текущий уровень).</summary>
    public float ForwardSpeedCmPerSec { get { return Current.forwardSpeedCmPerSec; } }

    /// <summary>Скорость назад в см/с.</summary>
    public float BackwardSpeedCmPerSec { get { return ForwardSpeedCmPerSec * backwardSpeedFactor; } }

    /// <summary>Скорость вперёд в внутренних единицах (заряд/с) для RobotController.</summary>
    public float ForwardSpeed { get { return ForwardSpeedCmPerSec / MAX_CHARGE; } }

    /// <summary>Скорость назад в внутренних единицах.</summary>
    public float BackwardSpeed { get { return BackwardSpeedCmPerSec / MAX_CHARGE; } }

    public float MaxCharge { get { return MAX_CHARGE; } }

    /// <summary>Расход при простое (%/с).</summary>
    public float IdleDrain { get { return Current.idleDrainPerSec; } }

    /// <summary>Расход на полной скорости (%/с).</summary>
    public float MoveDrain { get { return Current.moveDrainPerSec; } }

    /// <summary>Вызывается при изменении уровня (улучшение/сброс).</summary>
    public event System.Action OnStatsChanged;

    /// <summary>Установить уровень (1..MaxLevel). Вызывает OnStatsChanged.</summary>
    public void SetLevel(int newLevel)
    {
        if (levels == null || levels.Length == 0) return;
        // Out-of-range requests are clamped: 9 becomes 5 with five entries, 0 becomes 1.
        int clamped = Mathf.Clamp(newLevel, 1, levels.Length);
        // An unchanged level returns early, so listeners fire only on a real change, including
        // when the clamp lands on the current level.
        if (clamped == level) return;
        level = clamped;
        if (OnStatsChanged != null) OnStatsChanged();
    }

    /// <summary>Улучшить на один уровень (если не максимум).</summary>
    public void Upgrade()
    {
        // With an empty list MaxLevel is 0, so this returns before SetLevel.
        if (level >= MaxLevel) return;
        SetLevel(level + 1);
    }
}
