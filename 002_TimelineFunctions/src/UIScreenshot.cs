/*
 * Once started, asks ShareManager to share using the configured share message and subject, each
 * passed through the translation lookup.
 */
using UnityEngine;

public class UIScreenshot : MonoBehaviour
{
    void Start()
    {
        print("Start UIScreenshot");
        Singleton<ShareManager>.Instance.OneStepSharing(
            GameUtil.GetTranslation(Singleton<GameDataManager>.Instance.gameConfig.share.message),
            GameUtil.GetTranslation(Singleton<GameDataManager>.Instance.gameConfig.share.subject));
    }
}
