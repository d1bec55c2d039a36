// Stand-in for EasyMobile's RuntimeManager: initialization flag only (no native modules here).
using UnityEngine;

namespace EasyMobile
{
    public static class RuntimeManager
    {
        static bool initialized;

        public static bool IsInitialized()
        {
            return initialized;
        }

        public static void Init()
        {
            initialized = true;
            Debug.Log("EasyMobile initialized (stand-in)");
        }
    }
}
