using UnityEngine;

/// <summary>
/// The loading screen. Each time it is enabled it loads LevelName; once that level has loaded it
/// hides itself, unless DontHideAutomat is set, in which case it stays up until tapped.
/// </summary>
public class LoadingScript : Singleton<LoadingScript>
{
    public static string LevelName = "Garage";
    public bool DontHideAutomat;

    void OnEnable()
    {
        Application.LoadLevel(LevelName);
    }

    void OnLevelWasLoaded(int level)
    {
        if (!DontHideAutomat)
        {
            Hide();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
