/*
 * Forwards friend-list operations to the Nakama client using the shared session held by
 * NakamaManager. Each method is async void, so callers start the request without waiting for it,
 * and a failing request cannot be caught by them.
 */
using Nakama;
using UnityEngine;

public class FriendManager : Singleton<FriendManager>
{
    private void Awake()
    {

    }

    public async void AddFriendAsync(string username)
    {
        string[] usernames = { username };
        // Passes no ids and a single username, so the friend is looked up by username only.
        await NakamaManager.Instance.Client.AddFriendsAsync(NakamaManager.Instance.Session, null, usernames);
    }

    public async void ListFriendAsync()
    {
        IApiFriendList friends = await NakamaManager.Instance.Client.ListFriendsAsync(NakamaManager.Instance.Session);
        // Listing only writes each friend's name and state to the log; nothing is stored.
        foreach (IApiFriend f in friends.Friends)
        {
            Debug.LogFormat("Friend '{0}' state '{1}'", f.User.Username, f.State);
        };
    }

    public async void DeleteFriendsAsync(string[] ids, string[] names)
    {
        await NakamaManager.Instance.Client.DeleteFriendsAsync(NakamaManager.Instance.Session, ids, names);
    }
    public async void BlockFriendsAsync(string[] ids, string[] names)
    {
        await NakamaManager.Instance.Client.BlockFriendsAsync(NakamaManager.Instance.Session, ids, names);
    }
}
