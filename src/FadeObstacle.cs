using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Делает объект (и при желании дочерние меши) полупрозрачным по вызову FadeOut()
/// и возвращает непрозрачность по FadeIn().
/// Использует MaterialPropertyBlock — не «плодит» материалы и работает с одним shared
/// material'ом. Материал должен иметь свойство _FadeAmount.
/// </summary>
public class FadeObstacle : MonoBehaviour
{
    [Header("Что фейдить")]
    [Tooltip("Если true — все Renderer'ы в детях тоже фейдятся (столешница + ножки).")]
    public bool includeChildren = true;

    [Header("Плавность")]
    [Tooltip("За сколько секунд объект становится прозрачным.")]
    [Min(0.01f)]
    public float fadeOutDuration = 0.15f;

    [Tooltip("За сколько секунд возвращается к непрозрачному.")]
    [Min(0.01f)]
    public float fadeInDuration = 0.25f;

    [Tooltip("До какого значения фейдить. 0 = полностью исчез, 0.3 = лёгкий контур.")]
    [Range(0f, 1f)]
    public float minFadeValue = 0.05f;

    // Предварительное выделение для GetComponentsInChildren — без GC в Update().
    private Renderer[] _renderers;
    private MaterialPropertyBlock _mpb;
    private static readonly int FadeAmountID = Shader.PropertyToID("_FadeAmount");

    // Текущее значение, чтоб плавно его анимировать.
    private float _currentFade = 1f;
    private float _targetFade = 1f;

    private void Awake()
    {
        _mpb = new MaterialPropertyBlock();
        // Inactive children are included so hidden parts also get the value. Without a Renderer
        // here the array holds null, filtered below.
        _renderers = includeChildren
            ? GetComponentsInChildren<Renderer>(true)
            : new[] { GetComponent<Renderer>() };

        // Отбрасываем рендереры без поддержки _FadeAmount.
        var valid = new List<Renderer>();
        foreach (var r in _renderers)
        {
            if (r == null) continue;
            // Проверяем sharedMaterial — копия материала не создаётся.
            if (r.sharedMaterial != null && r.sharedMaterial.HasProperty(FadeAmountID))
                valid.Add(r);
        }
        _renderers = valid.ToArray();

        // Writes 1 so every block holds a defined value before any fade.
        ApplyFade(1f); // непрозрачный по умолчанию
    }

    public void FadeOut()
    {
        // Calling this mid fade-in reverses from the current value without a jump.
        _targetFade = minFadeValue;
        // Анимация идёт в Update().
    }

    public void FadeIn()
    {
        _targetFade = 1f;
    }

    private void Update()
    {
        // MoveTowards lands exactly on the target, so Update idles once settled.
        if (Mathf.Approximately(_currentFade, _targetFade)) return;

        // The rate covers the whole 0–1 range per duration, not the actual distance. Example:
        // fade-out 0.15 s to 0.05 takes 0.1425 s.
        float rate = _targetFade < _currentFade
            ? 1f / Mathf.Max(fadeOutDuration, 0.01f)
            : 1f / Mathf.Max(fadeInDuration, 0.01f);

        _currentFade = Mathf.MoveTowards(_currentFade, _targetFade, rate * Time.deltaTime);
        ApplyFade(_currentFade);
    }

    private void ApplyFade(float value)
    {
        for (int i = 0; i < _renderers.Length; i++)
        {
            var r = _renderers[i];
            if (r == null) continue;
            r.GetPropertyBlock(_mpb);
            _mpb.SetFloat(FadeAmountID, value);
            r.SetPropertyBlock(_mpb);
        }
    }
}
