/*
 * A dirt decal that turns its collider into a trigger, so the brush can find it without blocking
 * the robot. Clean marks the spot once, plays the optional effects and raises both static events.
 * It then fades the decal's alpha through a property block and deactivates the object.
 */
using System;
using UnityEngine;

/// <summary>
/// Пятно грязи на полу. Имеет BoxCollider (Is Trigger = true) — пылесос проходит
/// через него и щётка убирает пятно.
/// </summary>
public class DirtSpot : MonoBehaviour
{
    [Header("Визуал")]
    [Tooltip("Рендерер декали грязи. Если пусто — берём Renderer на этом объекте.")]
    public Renderer dirtRenderer;

    [Header("Эффекты (опционально)")]
    public GameObject cleanPuffPrefab;
    public AudioClip  cleanSound;

    [Tooltip("Длительность плавного исчезновения при очистке, сек. 0 = мгновенно.")]
    public float fadeDuration = 0.15f;

    public bool IsClean { get; private set; }

    public static event Action<DirtSpot> OnCleaned;
    public static event Action<DirtSpot> OnCleanedProgress;

    // MaterialPropertyBlock на пятно и предпосчитанный ID, общий для всех пятен.
    private MaterialPropertyBlock _mpb;
    private static readonly int AlphaID = Shader.PropertyToID("_Alpha");

    private void Awake()
    {
        _mpb = new MaterialPropertyBlock();
        if (dirtRenderer == null) dirtRenderer = GetComponent<Renderer>();

        // Триггер: BrushCleaner его опрашивает; сам триггер
        // не мешает проходу робота.
        var col = GetComponent<Collider>();
        if (col == null) { var box = gameObject.AddComponent<BoxCollider>(); box.isTrigger = true; }
        else              { col.isTrigger = true; }
    }

    /// <summary>Убрать пятно (вызывается из BrushCleaner).</summary>
    public void Clean()
    {
        // This guard makes repeated brush hits harmless, so effects and events fire only once per
        // spot.
        if (IsClean) return;
        IsClean = true;

        if (cleanPuffPrefab) Instantiate(cleanPuffPrefab, transform.position, Quaternion.identity);
        if (cleanSound) AudioSource.PlayClipAtPoint(cleanSound, transform.position);

        OnCleaned?.Invoke(this);
        OnCleanedProgress?.Invoke(this);

        StartCoroutine(FadeOutRoutine());
    }

    private void SetAlpha(float a)
    {
        if (dirtRenderer == null) return;
        // Reading the block first keeps any other values already set on the renderer.
        dirtRenderer.GetPropertyBlock(_mpb);
        _mpb.SetFloat(AlphaID, a);
        dirtRenderer.SetPropertyBlock(_mpb);
    }

    private System.Collections.IEnumerator FadeOutRoutine()
    {
        // A zero or negative duration skips the fade and hides the spot at once.
        if (fadeDuration <= 0f)
        {
            gameObject.SetActive(false);
            yield break;
        }

        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            // Example: a fadeDuration of 0.15 and a frame of 0.05 s give an alpha of about 0.67
            // after the first step.
            SetAlpha(1f - (t / fadeDuration));
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
