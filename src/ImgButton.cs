using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button's Image that shows an on or an off sprite.
/// </summary>
public class ImgButton : MonoBehaviour
{
    public Sprite onSprite;
    public Sprite offSprite;

    public void ChangeSprite(bool on)
    {
        GetComponent<Image>().sprite = on ? onSprite : offSprite;
    }

    /// <summary>
    /// Shows the sprite that is not showing.
    /// </summary>
    public void ChangeSprite()
    {
        ChangeSprite(GetComponent<Image>().sprite != onSprite);
    }
}
