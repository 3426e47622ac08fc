using UnityEngine;

/// <summary>
/// The music, played on this object's AudioSource.
/// </summary>
public class MainAudio : Singleton<MainAudio>
{
    public void Play()
    {
        audio.Play();
    }

    public void Stop()
    {
        audio.Stop();
    }

    public void Volume(float volume)
    {
        audio.volume = volume;
    }
}
