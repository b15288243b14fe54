using UnityEngine;

/// <summary>
/// Fit runs once in Start. It can also be re-run from the component's context menu after the model
/// changes.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class AutoFitController : MonoBehaviour
{
    [Tooltip("Дочерний объект с моделью (меш робота). Если пусто — берём Renderer на этом объекте.")]
    public Transform visualRoot;

    [Tooltip("Отступ от видимой модели до коллайдера. 0 — коллайдер ровно по мешу.")]
    public float margin = 0f;

    [Tooltip("Минимальный skin width для CharacterController (0.01–0.02 — самый предсказуемый проход).")]
    public float skinWidth = 0.02f;

    void Start() { Fit(); }

    [ContextMenu("Fit Controller To Model")]
    public void Fit()
    {
        var cc = GetComponent<CharacterController>();

        // Собираем все Renderer'ы визуальной модели.
        var renderers = (visualRoot != null ? visualRoot : transform).GetComponentsInChildren<Renderer>();
        // On no renderers it returns before touching the controller, so the controller keeps its
        // previous size.
        if (renderers.Length == 0) { Debug.LogWarning("Нет Renderer'ов для расчёта"); return; }

        Bounds b = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);

        // Центр визуальной модели в локальных координатах (мир-координата центра bounds
        // не совпадает с localPosition меша — переводим).
        Vector3 center = transform.InverseTransformPoint(b.center);

        // Example: a 0.6 × 0.4 footprint with margin 0 gives radius 0.3.
        float radius = Mathf.Max(b.size.x, b.size.z) * 0.5f + margin;   // радиус из XZ
        // Но CharacterController требует height >= 2*radius, иначе высота будет
        // проигнорирована. Если модель широкая и низкая — высота = 2*radius.
        float height = Mathf.Max(b.size.y + margin * 2f, radius * 2f);

        cc.radius = radius;
        cc.height = height;
        // Only X and Z follow the mesh center; Y is half the height, so the capsule bottom sits at
        // this object's pivot.
        cc.center = new Vector3(center.x, height * 0.5f, center.z);

        // Параметры CC, критичные для вылезания на края:
        cc.skinWidth = skinWidth;          // малый skin — ближе к геометрии
        cc.stepOffset = 0.15f;             // 0.15 не 0.3 — мельче ступеньки
        cc.slopeLimit = 45f;

        // Диагональный радиус: для прямоугольного меша CC будет «срезать» углы.
        float innerRadius = Mathf.Min(b.size.x, b.size.z) * 0.5f;
        // The 0.01 tolerance keeps a square footprint with zero margin quiet. Any margin above
        // 0.01 always logs this.
        if (radius > innerRadius + 0.01f)
            Debug.Log($"CC радиус ({radius:F3}) больше узкой стороны модели ({innerRadius:F3}). " +
                      "Для прямоугольной модели CC будет резать углы.");
    }
}
