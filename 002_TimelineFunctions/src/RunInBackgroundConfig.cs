/*
 * Sets Application.runInBackground; TargetFrameRateConfig writes it too, so whichever runs last
 * wins.
 */
using UnityEngine;

public class RunInBackgroundConfig : ConfigBehaviour {
    public bool runInBackground;

    public override void Configure() {
        Application.runInBackground = runInBackground;
    }
}
