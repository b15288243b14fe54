using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Находится на ПЛАТЕ (или том же объекте, что и робот) — один скрипт на робота.
/// Каждую проверку:
///   1) кидает широкий луч (SphereCast) от камеры к роботу;
///   2) находит все колайдеры-препятствия, собирает их FadeObstacle;
///   3) те, что попали под луч СЕЙЧАС, — включает fade-out;
///   4) те, что попали В ПРОШЛЫЙ раз, но не сейчас, — включает fade-in.
///
/// Это даёт естественный плавный переход: препятствие начинает исчезать
/// ровно в тот момент, когда оно попадает под луч.
/// </summary>
public class PlayerObstructionDetector : MonoBehaviour
{
    [Header("Камера")]
    [Tooltip("Если пусто — используется Camera.main.")]
    public Camera targetCamera;

    [Header("Проверка перекрытия")]
    [Tooltip("Слои, которые считаются препятствиями. Пол, робот и грязь — НЕ включать.")]
    public LayerMask obstructionMask = ~0;

    [Tooltip("Радиус проверки. 0.15–0.25 м — робот не точка.")]
    public float sphereCastRadius = 0.2f;

    [Header("Точка на роботе, к которой проверяем")]
    [Tooltip("Смещение вверх от pivot робота. 0.1–0.2 м — центр корпуса.")]
    public Vector3 targetOffset = new Vector3(0f, 0.15f, 0f);

    [Header("Производительность")]
    [Tooltip("Как часто проверять (сек). 0.03 = ~30 раз/с — достаточно.")]
    [Min(0.01f)] public float checkInterval = 0.03f;

    // Состояние
    readonly HashSet<FadeObstacle> _currentObstacles = new HashSet<FadeObstacle>();
    /// <summary>
    /// Comparing with the previous check means fades fire only on changes, not every check.
    /// </summary>
    readonly HashSet<FadeObstacle> _previousObstacles = new HashSet<FadeObstacle>();
    float _timer;

    void Start()
    {
        if (targetCamera == null) targetCamera = Camera.main;
    }

    void Update()
    {
        if (targetCamera == null) return;

        _timer += Time.deltaTime;
        // The timer is reset to 0 rather than reduced, so there is at most one check per frame and
        // at least checkInterval between checks.
        if (_timer < checkInterval) return;
        _timer = 0f;

        // Перенос текущих в предыдущие
        _previousObstacles.Clear();
        // Copy the set before clearing it. Both sets are needed for the diff below.
        foreach (var o in _currentObstacles) _previousObstacles.Add(o);
        _currentObstacles.Clear();

        // Направление и дистанция
        Vector3 origin = targetCamera.transform.position;
        Vector3 destination = transform.position + targetOffset;
        Vector3 dir = destination - origin;
        float dist = dir.magnitude;
        // The clamp avoids dividing by zero when the camera sits on the target point.
        dir /= Mathf.Max(dist, 0.0001f);

        // SphereCast
        RaycastHit[] hits = Physics.SphereCastAll(origin, sphereCastRadius, dir, dist,
            obstructionMask, QueryTriggerInteraction.Ignore);

        foreach (var hit in hits)
        {
            // Parent lookup lets child colliders count for their obstacle. The HashSet keeps
            // several hits on one obstacle as one entry.
            FadeObstacle obs = hit.collider.GetComponentInParent<FadeObstacle>();
            if (obs != null) _currentObstacles.Add(obs);
        }

        // Новые под лучом — fade-out
        foreach (var obs in _currentObstacles)
        {
            // Obstacles that stay covered get no repeated FadeOut call.
            if (!_previousObstacles.Contains(obs))
                obs.FadeOut();
        }

        // Те, что были, но нет — fade-in
        foreach (var obs in _previousObstacles)
        {
            if (!_currentObstacles.Contains(obs))
                obs.FadeIn();
        }
    }

    void OnDrawGizmosSelected()
    {
        if (targetCamera == null) return;
        Gizmos.color = new Color(1f, 0.4f, 0.2f, 0.5f);
        Gizmos.DrawLine(targetCamera.transform.position, transform.position + targetOffset);
        Gizmos.DrawWireSphere(transform.position + targetOffset, sphereCastRadius);
    }
}
