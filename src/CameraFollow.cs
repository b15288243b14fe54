using UnityEngine;

/// <summary>
/// Камера третьего лица с плавным следованием.
/// Вешать на саму Main Camera в 3D-сцене.
/// </summary>
[DisallowMultipleComponent]
public class CameraFollow : MonoBehaviour
{
    public Transform target;

    // Расстояние камеры от цели по оси взгляда.
    public float distance = 5f;

    // Высота камеры над целью.
    public float height = 3f;

    // Чем меньше, тем камера плотнее следует за целью.
    public float smoothTime = 0.15f;

    // Смещение точки, куда смотрит камера.
    public Vector3 lookOffset = new Vector3(0f, 0.5f, 0f);

    private Vector3 _velocity;

    private void LateUpdate()
    {
        if (target == null) return;

        // The camera sits behind the target's forward, so it swings as the target turns. Height is
        // along world up.
        Vector3 desired = target.position - target.forward * distance + Vector3.up * height;
        transform.position = Vector3.SmoothDamp(transform.position, desired, ref _velocity, smoothTime);
        // Aiming happens after the damped move, so the aim is exact while the position lags.
        transform.LookAt(target.position + lookOffset);
    }
}
