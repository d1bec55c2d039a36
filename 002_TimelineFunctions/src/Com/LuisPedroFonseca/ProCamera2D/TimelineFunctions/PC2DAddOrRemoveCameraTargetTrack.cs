/*
 * Timeline track that accepts only PC2DAddOrRemoveCameraTargetClip clips. Before building its
 * mixer, it stores each clip's TimelineClip on that clip's asset. The asset then hands it on to
 * the behaviour it creates. The mixer returned has one input per clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Com.LuisPedroFonseca.ProCamera2D.TimelineFunctions
{
    [TrackClipType(typeof(PC2DAddOrRemoveCameraTargetClip))]
    [TrackColor(1f, 0f, 0.3403339f)]
    public class PC2DAddOrRemoveCameraTargetTrack : TrackAsset
    {
        override public UnityEngine.Playables.Playable CreateTrackMixer(UnityEngine.Playables.PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (var clip in GetClips())
            {
                var playableToilAsset = clip.asset as PC2DAddOrRemoveCameraTargetClip;
                // Clips whose asset is some other type are skipped.
                if (playableToilAsset != null)
                {
                    playableToilAsset.ClipReference = clip;    
                }
            }
            return ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
