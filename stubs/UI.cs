// Заглушка Unity (не сам движок): тексты и выпадающие списки TextMesh Pro и слайдер uGUI —
// только их значения, без отрисовки.
namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value;
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        float _value;

        /// <summary>0..1.</summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }
}
