// Replaces ProCamera2D's camera core: the target list, and the camera following the targets' mean position.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class CameraTarget
    {
        public Transform TargetTransform;
    }

    public class ProCamera2D : MonoBehaviour
    {
        static ProCamera2D _instance;
        public static ProCamera2D Instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<ProCamera2D>();
                return _instance;
            }
        }

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        void Awake()
        {
            _instance = this;
        }

        public CameraTarget AddCameraTarget(Transform targetTransform)
        {
            var target = new CameraTarget { TargetTransform = targetTransform };
            CameraTargets.Add(target);
            return target;
        }

        public void RemoveCameraTarget(Transform targetTransform)
        {
            CameraTargets.RemoveAll(t => t.TargetTransform == targetTransform);
        }

        // Centres the camera on the live targets, kept inside the current room if there is one.
        void Update()
        {
            CameraTargets.RemoveAll(t => t.TargetTransform == null);
            if (CameraTargets.Count == 0)
                return;
            Vector3 sum = Vector3.zero;
            foreach (var t in CameraTargets)
                sum += t.TargetTransform.position;
            // The camera jumps to the plain mean at once, every target weighted alike, where
            // ProCamera2D eases toward its targets with follow smoothness and per-target
            // influence.
            Vector2 centre = sum / CameraTargets.Count;
            var rooms = GetComponent<ProCamera2DRooms>();
            if (rooms != null)
                centre = rooms.Clamp(centre);
            transform.position = new Vector3(centre.x, centre.y, transform.position.z);
        }
    }
}
