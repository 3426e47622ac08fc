// Stand-in for Unity's UI Text and Image.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        float _fillAmount = 1;
        public Sprite sprite;

        /// <summary>Kept in 0..1.</summary>
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }
}
