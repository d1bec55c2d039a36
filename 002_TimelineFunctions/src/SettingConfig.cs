/*
 * Gives SettingManager the AudioMixer assigned in the inspector.
 */
using UnityEngine.Audio;
using UnityEngine;

public class SettingConfig:ConfigBehaviour {

    public AudioMixer audioMixer;

    public override void Configure() {
        Singleton<SettingManager>.Instance.audioMixer = audioMixer;
    }
}
