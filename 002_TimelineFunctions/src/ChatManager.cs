/*
 * Declares an empty singleton manager with no members yet.
 */
using UnityEngine;

public class ChatManager : Singleton<ChatManager>
{
}
