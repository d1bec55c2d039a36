/*
 * Finds mode definitions by name, either the name given or the selected selectModeName. GetMode
 * returns null when no entry matches, and GetModeDisplayName then falls back to the raw name.
 */
using Nakama;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModeManager : Singleton<ModeManager>
{
    public List<ModeData> modes = new List<ModeData>();
    public string selectModeName = "time";

    public ModeData GetMode (string modeName)
    {
        return modes.Find(x => x.modeName.Equals(modeName));
    }

    public ModeData GetCurrentMode ()
    {
        return GetMode(selectModeName);
    }

    public string GetModeDisplayName(string modeName)
    {
        if (GetMode(modeName) != null)
            return GetMode(modeName).displayName.GetTranslation();
        else
            return modeName;
    }
}
