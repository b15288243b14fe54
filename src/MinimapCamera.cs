using UnityEngine;

/// <summary>
/// Камера миникарты:
///   - Постоянно ортографическая, проекция по Y (вид сверху).
///   - Высота фиксированная.
///   - Центр задаётся статично в Inspector (fixedCenter).
///     Если хочется следовать за роботом — переключи followTarget = true,
///     и центр будет ставиться на позицию target.
///
/// orthoSize можно менять в рантайме (например, слайдером UI).
/// </summary>
[RequireComponent(typeof(Camera))]
public class MinimapCamera : MonoBehaviour
{
    // ------------------------------------------------------------ Inspector
    [Header("Размер обзора")]
    [Tooltip("Половина высоты обзора в метрах. 10 = видно 20 м по вертикали.")]
    public float orthoSize = 10f;

    [Tooltip("Центр карты в мире. Если target задан и followTarget = true — игнорируется.")]
    public Vector3 fixedCenter = Vector3.zero;
    [Header("Следование")]
    public Transform target;
    public bool followTarget = false;

    [Min(0.1f)]
    public float followSmooth = 8f;

    [Header("Высота камеры над полом")]
    public float cameraHeight = 30f;

    private Camera _cam;

    // ------------------------------------------------------------ Awake
    private void Awake()
    {
        _cam = GetComponent<Camera>();
        _cam.orthographic = true;
        // Ortho size is set here and again every LateUpdate, so runtime zoom changes apply.
        _cam.orthographicSize = orthoSize;

        // Вид сверху: камера смотрит вниз, ось -Y вперёд.
        transform.rotation = Quaternion.Euler(90f, 0f, 0f);

        // Сплошной фон вокруг карты (скайбокс не рендерим).
        _cam.clearFlags = CameraClearFlags.SolidColor;

        // The camera snaps to the centre at start, so following does not glide in from the scene
        // position.
        Vector3 center = followTarget && target != null ? target.position : fixedCenter;
        // Height is fixed. Only X and Z come from the centre.
        transform.position = new Vector3(center.x, cameraHeight, center.z);
    }

    // ------------------------------------------------------------ LateUpdate
    private void LateUpdate()
    {
        // Применяем orthoSize в реальном времени (для зума через UI).
        _cam.orthographicSize = orthoSize;

        Vector3 center = followTarget && target != null ? target.position : fixedCenter;
        Vector3 desired = new Vector3(center.x, cameraHeight, center.z);

        // The factor is frame-rate independent. Example: followSmooth 8 at 60 fps closes about
        // 12.5% of the gap per frame. At timeScale 0 the factor is 0 and the camera holds still.
        transform.position = followTarget
            ? Vector3.Lerp(transform.position, desired, 1f - Mathf.Exp(-followSmooth * Time.deltaTime))
            : desired;
    }
}
