// Stand-in for Unity's UnityEngine.SocialPlatforms user interfaces.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
    }
}
