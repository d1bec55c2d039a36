/*
 * Sets Application.targetFrameRate (default 60) and runInBackground (default true).
 * RunInBackgroundConfig also writes runInBackground.
 */
using UnityEngine;

public class TargetFrameRateConfig : ConfigBehaviour {
    public bool runInBackground = true;
    public int targetFrameRate = 60;

    public override void Configure() {
        Application.targetFrameRate = targetFrameRate;
        Application.runInBackground = runInBackground;
    }
}
