// Replaces ProCamera2D's pixel-perfect extension: orthographic size from the screen height and pixels per unit.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DPixelPerfect : MonoBehaviour
    {
        public float PixelsPerUnit = 100;

        public void ResizeCameraToPixelPerfect()
        {
            GetComponent<Camera>().orthographicSize = Screen.height * 0.5f / PixelsPerUnit;
        }
    }
}
