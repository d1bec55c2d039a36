/*
 * Gives ModeManager the inspector-set list of game modes. ModeManager gets the same List object,
 * not a copy. ModeData describes each mode's display, prefab, playable scenes and player-count
 * bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModeConfig:ConfigBehaviour {
    public List<ModeData> modes;

    public override void Configure() {
        Singleton<ModeManager>.Instance.modes = modes;
    }
}

[System.Serializable]
public class ModeData {
    public string modeName;
    public string displayName;
    public Sprite sprite;
    public GameObject prefab;
    public PlaySceneData[] playSceneData;
    public int minPlayers = 2;
    public int maxPlayers = 4;
    public float scoerScale = 0.002f;
}
