/*
 * Runs each clip's add or remove camera target action once, on the frame when playback first
 * reaches the clip's start. Each frame it compares the root time from the previous frame with the
 * current root time. A clip fires when its start lies in [previous, current). Example: previous
 * 1.9, current 2.05, start 2.0 fires once. On the next frame the previous time is 2.05, so the
 * same clip does not fire again. In that same example, a jump from 1.0 to 5.0 would fire every
 * clip starting in between.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Com.LuisPedroFonseca.ProCamera2D.TimelineFunctions
{
    public class PC2DAddOrRemoveCameraTargetMixerBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// Starts at 0, so a clip starting at 0 fires on the first frame whose time is above 0.
        /// </summary>
        private float _currentTime;
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var inputCount = playable.GetInputCount();
            float globalTime = (float)playable.GetGraph().GetRootPlayable(0).GetTime();

            for (int i = 0; i < inputCount; i++)
            {
                var playableInput = (ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>)playable.GetInput(i);
                var behaviour = playableInput.GetBehaviour();

                // The action only runs while the application is playing, so scrubbing in the
                // editor moves no targets.
                if (Application.isPlaying && _currentTime <= behaviour.ClipStartTime && globalTime > behaviour.ClipStartTime)
                {
                    if (behaviour.action == PC2DAddOrRemoveCameraTarget.Add)
                    {
                        ProCamera2D.Instance.AddCameraTarget(behaviour.cameraTarget);
                    }
                    else
                    {
                        ProCamera2D.Instance.RemoveCameraTarget(behaviour.cameraTarget);
                    }
                }
            }

            // Saved after the loop so every clip in this frame is tested against the same previous
            // time.
            _currentTime = globalTime;
        }
    }
}
