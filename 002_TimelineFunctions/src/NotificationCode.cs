/// <summary>
/// Codes of the server's notifications. The friend codes are Nakama's own.
/// </summary>
public static class NotificationCode
{
    public const int Tips = 1;
    public const int Kickout = 2;
    public const int AddFriends = -2;
    public const int FriendAccept = -3;
}
