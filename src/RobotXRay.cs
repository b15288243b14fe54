/*
 * Each LateUpdate sphere-casts from the camera toward a point 0.15 above the robot's pivot, and
 * any hit on obstacleMask counts as occluded. An alpha value moves toward 1 while occluded and
 * toward 0 otherwise, at rates set by fadeInTime and fadeOutTime. The renderers are enabled only
 * while alpha is above 0.001, and the alpha is written to each one's _FadeAmount through a shared
 * MaterialPropertyBlock. Awake falls back to the main camera and to the renderers under a child
 * named "XRayVisual", then hides them.
 */
using UnityEngine;

/// <summary>
/// Рентген-обводка пылесоса: когда робот заезжает за препятствие
/// (ближе к камере есть препятствие), его дубликат «XRayVisual» плавно
/// проявляется и показывается СКВОЗЬ стены/мебель. Когда препятствия нет —
/// плавно исчезает. Используются material property blocks, никаких Instantiate.
/// </summary>
public class RobotXRay : MonoBehaviour
{
    [Header("Что показывать")]
    [Tooltip("Все Renderer'ы дубликата робота (XRayVisual и его дети).")]
    public Renderer[] xrayRenderers;

    [Header("Камера и проверка")]
    public Camera mainCamera;
    [Tooltip("Слои, которые считаются препятствиями (стол, стены, мебель). НЕ пол, НЕ сам робот.")]
    public LayerMask obstacleMask = ~0;
    [Tooltip("Радиус проверки — робот не точка. 0.15–0.25 м обычно достаточно.")]
    public float checkRadius = 0.2f;

    [Header("Плавность")]
    [Tooltip("За сколько секунд проявляется, сек.")]
    [Min(0.01f)] public float fadeInTime = 0.12f;
    [Tooltip("За сколько секунд исчезает, сек.")]
    [Min(0.01f)] public float fadeOutTime = 0.25f;

    MaterialPropertyBlock _mpb;
    float _alpha;
    bool _occluded;

    /// <summary>
    /// The property ID is looked up once and shared by all instances.
    /// </summary>
    static readonly int FadeAmountID = Shader.PropertyToID("_FadeAmount");

    void Awake()
    {
        _mpb = new MaterialPropertyBlock();
        if (mainCamera == null) mainCamera = Camera.main;

        // The child search runs only when nothing was assigned, and it includes inactive children.
        if (xrayRenderers == null || xrayRenderers.Length == 0)
        {
            Transform t = transform.Find("XRayVisual");
            if (t != null) xrayRenderers = t.GetComponentsInChildren<Renderer>(true);
        }

        SetRenderersActive(false);
    }

    void LateUpdate()
    {
        if (mainCamera == null) return;

        Vector3 origin = mainCamera.transform.position;
        // The same 0.15 offset is used by the gizmo line, so the drawn line shows the path that is
        // checked.
        Vector3 dir = (transform.position + Vector3.up * 0.15f) - origin;
        float dist = dir.magnitude;
        dir /= Mathf.Max(dist, 0.0001f);

        _occluded = Physics.SphereCast(origin, checkRadius, dir, out _, dist,
            obstacleMask, QueryTriggerInteraction.Ignore);

        // The rate is in alpha units per second: a fadeInTime of 0.12 gives about 8.33, so alpha
        // goes from 0 to 1 in 0.12 s, and a fadeOutTime of 0.25 gives 4.
        float speed = _occluded ? (1f / Mathf.Max(fadeInTime, 0.01f)) : (1f / Mathf.Max(fadeOutTime, 0.01f));
        _alpha = Mathf.MoveTowards(_alpha, _occluded ? 1f : 0f, speed * Time.deltaTime);

        bool wantVisible = _alpha > 0.001f;
        SetRenderersActive(wantVisible);
        if (wantVisible) ApplyFade(_alpha);
        // Когда visible = false, MPB не трогаем — рендереры и так выключены.
    }

    void SetRenderersActive(bool on)
    {
        if (xrayRenderers == null) return;
        for (int i = 0; i < xrayRenderers.Length; i++)
        {
            var r = xrayRenderers[i];
            if (r == null) continue;
            // Writes happen only when the state differs.
            if (r.enabled != on) r.enabled = on;
        }
    }

    void ApplyFade(float a)
    {
        if (xrayRenderers == null) return;
        for (int i = 0; i < xrayRenderers.Length; i++)
        {
            var r = xrayRenderers[i];
            if (r == null) continue;
            // The block is read first so other properties already set on the renderer are kept,
            // and the one block is reused for every renderer.
            r.GetPropertyBlock(_mpb);
            _mpb.SetFloat(FadeAmountID, a);
            r.SetPropertyBlock(_mpb);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (mainCamera == null) return;
        Gizmos.color = new Color(0.3f, 0.8f, 1f, 0.5f);
        Gizmos.DrawLine(mainCamera.transform.position, transform.position + Vector3.up * 0.15f);
    }
}
