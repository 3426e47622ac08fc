/*
 * On each enable, shows a random sprite from sprites. For the won window, level 20 shows the
 * lastLevel object in place of the normal won object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SetWindowImage : MonoBehaviour
{
    public Sprite[] sprites;
    public Image image;
    public bool wonWindow;
    public GameObject won;
    public GameObject lastLevel;
    void OnEnable()
    {
        image.sprite = sprites[UnityEngine.Random.Range(0, sprites.Length)];
        if (wonWindow)
        {
            if (GameManager.Instance.currentLevelIndex == 20)
            {
                lastLevel.SetActive(true);
                won.SetActive(false);
            }
            else
            {
                lastLevel.SetActive(false);
                won.SetActive(true);
            }
        }
    }
}
