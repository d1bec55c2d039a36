// Stand-in for EasyMobile's GameServices sign-in: signs in a local user whose id is stable per machine.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace EasyMobile
{
    public static class GameServices
    {
        public static event Action UserLoginSucceeded;
        public static event Action UserLoginFailed;

        public static ILocalUser LocalUser { get; private set; }

        public static void Init()
        {
            LocalUser = new LocalUserStandIn("local-" + SystemInfo.deviceUniqueIdentifier);
            UserLoginSucceeded?.Invoke();
        }

        class LocalUserStandIn : ILocalUser
        {
            public LocalUserStandIn(string id)
            {
                this.id = id;
            }

            public string id { get; }
        }
    }
}
