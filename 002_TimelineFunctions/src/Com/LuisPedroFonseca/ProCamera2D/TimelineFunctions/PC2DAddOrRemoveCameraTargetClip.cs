/*
 * Timeline clip asset for one add-or-remove camera target action. When the graph is built it
 * creates a PC2DAddOrRemoveCameraTargetBehaviour playable from the template, then gives it the
 * TimelineClip stored by the track and the Transform resolved for this graph. The mixer then reads
 * those values.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Com.LuisPedroFonseca.ProCamera2D.TimelineFunctions
{
    [Serializable]
    public class PC2DAddOrRemoveCameraTargetClip : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// An ExposedReference lets an asset point at a scene Transform; it only becomes a
        /// Transform once resolved against a graph's resolver.
        /// </summary>
        public ExposedReference<Transform> cameraTarget;

        public PC2DAddOrRemoveCameraTargetBehaviour template = new PC2DAddOrRemoveCameraTargetBehaviour();

        /// <summary>
        /// The track's CreateTrackMixer fills this in.
        /// </summary>
        public TimelineClip ClipReference { get; set; }

        /// <summary>
        /// None means the clip offers no blending, looping or extrapolation options.
        /// </summary>
        public ClipCaps clipCaps { get { return ClipCaps.None; } }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>.Create(graph, template);
            var addOrRemoveCameraTarget = playable.GetBehaviour();
            addOrRemoveCameraTarget.ClipReference = ClipReference;

            addOrRemoveCameraTarget.cameraTarget = cameraTarget.Resolve(graph.GetResolver());

            return playable;
        }
    }
}
