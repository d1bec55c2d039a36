/*
 * Keeps the music and UI volume and the single-player flag in PlayerPrefs. Volumes are applied to
 * the AudioMixer parameters named by musicPrefs and soundPrefs, and the flag is applied to
 * MatchCommunicationManager. Start loads the saved values, and each setter updates both the live
 * target and PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SettingManager : Singleton<SettingManager>
{
    public AudioMixer audioMixer;
    public string musicPrefs = "MusicVolume";
    public string soundPrefs = "UIVolume";
    public string singletonPlay = "SingletonPlay";
    // Start is called before the first frame update
    void Start()
    {
        LoadSetting();
    }

    public void LoadSetting()
    {
        // With no saved value, GetFloat returns 0, so both mixer parameters start at 0.
        audioMixer.SetFloat(musicPrefs, PlayerPrefs.GetFloat(musicPrefs));
        audioMixer.SetFloat(soundPrefs, PlayerPrefs.GetFloat(soundPrefs));
        // The flag defaults to on when it was never saved, since the fallback is 1; any stored
        // value above 0 counts as on.
        MatchCommunicationManager.Instance.isSingleton = PlayerPrefs.GetInt(singletonPlay, 1) > 0;
    }

    public void SetSingletonPlay(bool value)
    {
        MatchCommunicationManager.Instance.isSingleton = value;
        // Stored as 1 or 0 to match the check in LoadSetting.
        PlayerPrefs.SetInt(singletonPlay, value ? 1 : 0);
    }

    public bool GetSingletonPlay()
    {
        return MatchCommunicationManager.Instance.isSingleton;
    }
    public void SetSound(float value)
    {
        audioMixer.SetFloat(soundPrefs, value);
        PlayerPrefs.SetFloat(soundPrefs, value);
    }
    public void SetMusic(float value)
    {
        audioMixer.SetFloat(musicPrefs, value);
        PlayerPrefs.SetFloat(musicPrefs, value);
    }

    public float GetSound()
    {
        // GetFloat fails when the mixer has no parameter by that name, and 0 is returned then.
        if (audioMixer.GetFloat(soundPrefs, out var value))
        {
            return value;
        }
        return 0;
    }
    public float GetMusic()
    {
        if (audioMixer.GetFloat(musicPrefs, out var value))
        {
            return value;
        }
        return 0;
    }
}
