using UnityEngine;

/// <summary>
/// Щётка пылесоса. Периодически проверяет через Physics.OverlapSphere небольшой сферой
/// вокруг себя — какие DirtSpot'ы попали в радиус, и убирает их.
///
/// OverlapSphere зовём не каждый кадр, а раз в checkInterval —
/// это экономит ресурсы и хорошо читается.
/// </summary>
public class BrushCleaner : MonoBehaviour
{
    [Header("Щётка")]
    [Tooltip("Радиус всасывания, м. Подгони под визуальный размер щётки.")]
    public float brushRadius = 0.22f;

    [Tooltip("Слой, на котором лежат пятна (DirtSpot). Оставь всё, если не уверен.")]
    public LayerMask dirtLayer = ~0;

    [Tooltip("Частота проверки, сек. 0.05 = 20 раз/с — незаметно и дешево.")]
    public float checkInterval = 0.05f;

    private float _timer;
    /// <summary>
    /// Static, so it is shared by every brush. More than 32 overlapping colliders in one check are
    /// cut off.
    /// </summary>
    private static readonly Collider[] _buffer = new Collider[32];

    private void Update()
    {
        _timer += Time.deltaTime;
        if (_timer < checkInterval) return;
        // Reset to zero rather than reduced by the interval, so the real period is at least
        // checkInterval plus part of a frame.
        _timer = 0f;

        int count = Physics.OverlapSphereNonAlloc(transform.position, brushRadius, _buffer,
                                                   dirtLayer, QueryTriggerInteraction.Collide);
        for (int i = 0; i < count; i++)
        {
            // Searching parents lets the collider sit on a child of the spot.
            var spot = _buffer[i].GetComponentInParent<DirtSpot>();
            if (spot != null && !spot.IsClean) spot.Clean();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.85f, 0.1f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, brushRadius);
    }
}
