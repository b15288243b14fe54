using UnityEngine;

/// <summary>
/// Поворачивает объект (или его дочерние трансформы), чтобы он всегда был лицом к камере.
/// Режим «только по Y» (по умолчанию) = объект поворачивается только вокруг вертикали,
/// не наклоняясь вниз/вверх — идеально для текста над твёрдым боком.
/// </summary>
public class BillboardToCamera : MonoBehaviour
{
    public enum Mode
    {
        YawOnly,   // только вокруг Y — текст стоит вертикально, не наклоняется
        Full3D     // полный 3D-поворот лицом к камере (для пылинок, частиц и т.п.)
    }

    [Header("Камера")]
    [Tooltip("Если пусто — берётся Camera.main каждый кадр.")]
    public Camera targetCamera;

    [Header("Режим")]
    public Mode mode = Mode.YawOnly;

    [Header("Смещение")]
    [Tooltip("Доп. поворот после билборда (например, 180, если текст смотрит «спиной»).")]
    public float yawOffset;

    [Header("Сглаживание")]
    [Tooltip("0 = мгновенный поворот, 10 = очень плавно.")]
    [Range(0f, 30f)]
    public float smoothing = 8f;

    [Tooltip("Если true — поворачиваем сам объект. Если false — только дочерние (полезно, если скрипт на родителе с логикой).")]
    public bool rotateSelf = true;

    private Transform _tr;
    private Transform _camTr;

    private void Awake()
    {
        // With rotateSelf off only the first child turns, or this object if it has none. This is
        // decided once in Awake.
        _tr = rotateSelf ? transform : (transform.childCount > 0 ? transform.GetChild(0) : transform);
        RefreshCamera();
    }

    private void LateUpdate()
    {
        // Camera.main is queried only while targetCamera is null, including after the cached
        // camera is destroyed.
        RefreshCamera();
        if (_camTr == null) return;

        Quaternion targetRot = mode == Mode.YawOnly ? ComputeYawRot() : ComputeFullRot();
        // The offset is applied in the billboard's local frame, after the facing rotation.
        targetRot *= Quaternion.Euler(0f, yawOffset, 0f);

        // 1 - exp(-smoothing·dt) makes convergence frame-rate independent. Smoothing 8 covers
        // about 55% of the remaining angle in 0.1 s.
        if (smoothing <= 0.01f)
        {
            _tr.rotation = targetRot;
        }
        else
        {
            // через exp — независимо от deltaTime
            _tr.rotation = Quaternion.Slerp(_tr.rotation, targetRot, 1f - Mathf.Exp(-smoothing * Time.deltaTime));
        }
    }

    private void RefreshCamera()
    {
        if (targetCamera == null) targetCamera = Camera.main;
        _camTr = targetCamera != null ? targetCamera.transform : null;
    }

    // Только вокруг Y: направление к камере проецируется на горизонталь, наклон
    // игнорируется — объект остаётся «стоять».
    private Quaternion ComputeYawRot()
    {
        Vector3 toCam = _camTr.position - _tr.position;
        toCam.y = 0f;
        // With the camera straight above, the horizontal direction vanishes, so the current
        // rotation is kept, less the offset that LateUpdate adds again.
        if (toCam.sqrMagnitude < 0.0001f) return _tr.rotation * Quaternion.Euler(0f, -yawOffset, 0f);
        return Quaternion.LookRotation(toCam.normalized, Vector3.up);
    }

    // Полный 3D: смотрим на камеру, объект поворачивается и вокруг оси X. Для
    // частиц/спрайтов, не требующих «стоять».
    private Quaternion ComputeFullRot()
    {
        // Unlike the yaw mode, forward here points away from the camera, so the two modes may need
        // different yawOffset values.
        Vector3 fromCam = _tr.position - _camTr.position;   // направление «от камеры» — объект смотрит НА камеру
        return Quaternion.LookRotation(fromCam, _camTr.up);
    }
}
