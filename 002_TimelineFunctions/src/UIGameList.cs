/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using Nakama.TinyJson;
using TMPro;

public class UIGameList : MonoBehaviour
{
}
