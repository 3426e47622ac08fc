using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message window; its close button deactivates the window.
/// </summary>
public class PopUp : MonoBehaviour
{
    public GameObject window;
    public Text titleText;
    public Text messageText;

    public static PopUp Instance;

    void Awake()
    {
        Instance = this;
    }

    public void Show(string title, string message)
    {
        titleText.text = title;
        messageText.text = message;
        window.SetActive(true);
    }
}
