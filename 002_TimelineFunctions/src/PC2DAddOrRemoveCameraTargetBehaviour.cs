/*
 * Holds a Timeline clip's ProCamera2D target and whether to add or remove it, and labels the clip
 * to match that choice.
 */
using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[Serializable]
public class PC2DAddOrRemoveCameraTargetBehaviour : PlayableBehaviour
{
    public Transform cameraTarget;
    public PC2DAddOrRemoveCameraTarget action;

    /// <summary>
    /// Must be assigned before the graph starts, because OnGraphStart and ClipStartTime read it.
    /// </summary>
    public TimelineClip ClipReference { get; set; }

    public float ClipStartTime
    {
        get { return (float)ClipReference.start; }
    }

    public override void OnGraphStart(Playable playable)
    {
        // Renames the clip in the Timeline to "Add Camera Target" or "Remove Camera Target".
        ClipReference.displayName = (action == PC2DAddOrRemoveCameraTarget.Add ? "Add Camera Target" : "Remove Camera Target");

        base.OnGraphStart(playable);
    }
}
