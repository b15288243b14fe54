using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Две статы: батарея (проценты) и скорость (см/с). В этой версии:
/// - chargeLabel — «Заряд батареи: 90%» на нормальном Canvas;
/// - chargeModel — TMP_Text, привязанный к пылесосу;
///   цвет меняется по зарядам:
///       ≥ yellowThreshold01 → normalColor
///       &lt; yellowThreshold01 и ≥ redThreshold01 → yellowColor + жёлтое мигание
///       &lt; redThreshold01 → redColor + быстрое красное мигание (без дубляжа chargeLabel —
///       chargeLabel остаётся на Canvas и просто показывает тот же процент);
/// - speedLabel — «Скорость: 50 см/с» на нормальном Canvas.
/// </summary>
public class VacuumHUD : MonoBehaviour
{
    [Header("Источники данных")]
    public Battery battery;
    public RobotController robot;

    [Header("Тексты на Canvas")]
    public TMP_Text chargeLabel;
    public TMP_Text speedLabel;

    [Header("Тексты на Пылесосе")]
    public TMP_Text chargeModel;

    [Header("Формат")]
    public string chargeFormat = "Заряд батареи: {0:F0}%";
    public string chargeModelFormat = "{0:F0}%";
    public string speedFormat = "Скорость: {0:F0} см/с";

    [Header("Цвет chargeModel по заряду")]
    public Color normalColor = Color.white;
    public Color yellowColor = new Color(1f, 0.85f, 0.1f);
    public Color redColor = new Color(1f, 0.2f, 0.2f);

    [Tooltip("Порог, ниже которого chargeModel становится жёлтым и мигает.")]
    [Range(0f, 1f)] public float yellowThreshold01 = 0.2f;
    [Tooltip("Порог, ниже которого chargeModel становится красным.")]
    [Range(0f, 1f)] public float redThreshold01 = 0.05f;

    [Header("Мигание")]
    public bool blinkWhenLow = true;
    [Tooltip("Частота мигания при жёлтом (раз в секунду).")]
    [Min(0.1f)] public float yellowBlinkSpeed = 4f;
    [Tooltip("Частота мигания при красном (раз в секунду).")]
    [Min(0.1f)] public float redBlinkSpeed = 8f;
    [Tooltip("Минимальная альфа в мигании (0 = полностью невидим).")]
    [Range(0f, 1f)] public float minBlinkAlpha = 0.15f;

    float _blinkPhase;

    /// <summary>
    /// Subscribe and unsubscribe are paired in OnEnable and OnDisable, so a disabled HUD gets no
    /// updates.
    /// </summary>
    void OnEnable()
    {
        if (battery != null)
            battery.OnChanged += HandleCharge;
    }

    void OnDisable()
    {
        if (battery != null)
            battery.OnChanged -= HandleCharge;
    }

    void Start()
    {
        // OnChanged fires only on changes, so the first values are drawn here.
        if (battery != null)
            HandleCharge(battery.Current, battery.Max);
    }

    void Update()
    {
        if (speedLabel != null && robot != null)
            speedLabel.text = string.Format(speedFormat, robot.CurrentSpeedCmPerSec);

        // Update changes only alpha. The hue is set in HandleCharge when the charge changes.
        if (chargeModel != null && battery != null && blinkWhenLow)
        {
            float n = battery.Normalized;
            if (n < yellowThreshold01)
            {
                // yellowBlinkSpeed / redBlinkSpeed — раз в секунду, 3.14...*2 переводит в радианы.
                float speed = n < redThreshold01 ? redBlinkSpeed : yellowBlinkSpeed;
                // Phase in radians. At 4 blinks per second it advances 8π per second.
                _blinkPhase += Time.deltaTime * speed * Mathf.PI * 2f;
                // t swings 0..1, so alpha swings between minBlinkAlpha and 1.
                float t = 0.5f + 0.5f * Mathf.Sin(_blinkPhase);
                float a = Mathf.Lerp(minBlinkAlpha, 1f, t);
                Color c = chargeModel.color;
                c.a = a;
                chargeModel.color = c;
            }
        }
    }

    void HandleCharge(float current, float max)
    {
        // Zero max capacity shows 0% instead of dividing by zero.
        float pct = max > 0f ? (current / max) * 100f : 0f;
        float n = max > 0f ? current / max : 0f;

        if (chargeLabel != null)
            chargeLabel.text = string.Format(chargeFormat, pct);

        if (chargeModel != null)
        {
            chargeModel.text = string.Format(chargeModelFormat, pct);

            // Выбираем цвет и сбрасываем фазу мигания, если переходим в новую зону
            Color c;
            // Red is checked first because it is meant to lie below yellow. If redThreshold01 is
            // set above yellowThreshold01, the yellow band never shows.
            if (n < redThreshold01)
            {
                c = redColor;
            }
            else if (n < yellowThreshold01)
            {
                c = yellowColor;
            }
            else
            {
                c = normalColor;
            }

            // Leaving the low zone, or with blinking off, the label turns fully opaque and the
            // blink restarts from phase 0 next time.
            if (!blinkWhenLow || n >= yellowThreshold01)
            {
                c.a = 1f;
                _blinkPhase = 0f;
            }
            else
            {
                // Сохраняем текущий альфа-мигающий коэффициент — иначе цвет «прыгнет» при первом записанном изменении.
                c.a = chargeModel.color.a;
            }

            chargeModel.color = c;
        }
    }
}
