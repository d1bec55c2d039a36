// Stand-in for Unity's UnityEngine.SocialPlatforms user interfaces.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
    }
}
