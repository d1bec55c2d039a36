/*
 * Shows a newly obtained product with an endlessly rotating effect and offers sharing once a
 * product screenshot file exists.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using TMPro;

public class UIShowProduct : MonoBehaviour
{
    public Image effect;
    public Image product;
    public Button shareButton;

    void Start()
    {
        // SetLoops(-1) repeats forever; each loop turns the effect 90 degrees over 5 seconds at
        // constant speed.
        effect.transform.DOLocalRotate(new Vector3(0, 0, -90), 5f, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1);
        shareButton.onClick.AddListener(ShareGameResult);
        shareButton.interactable = false;

        // Polls every tenth frame and enables sharing only once ShareManager reports a screenshot
        // path.
        gameObject.GetOrAddComponent<ObservableUpdateTrigger>()
            .UpdateAsObservable()
            .SampleFrame(10)
            .Subscribe(x =>
            {
                shareButton.interactable = !string.IsNullOrEmpty(Singleton<ShareManager>.Instance.gameProductScreenshotFilePath);
            });
    }

    public void Screenshot()
    {
        Singleton<ShareManager>.Instance.SaveGameProductScreenshot(false);
    }

    public void ShareGameResult()
    {
        if (!string.IsNullOrEmpty(Singleton<ShareManager>.Instance.gameProductScreenshotFilePath))
        {
            // Passes the screenshot path, the configured share URL and three text lines: the
            // display name, a translated caption and an empty string.
            Singleton<UIManager>.Instance.ShowScreenshots(Singleton<ShareManager>.Instance.gameProductScreenshotFilePath, Singleton<GameDataManager>.Instance.gameConfig.share.url, new string[] { Singleton<GameDataManager>.Instance.user.DisplayName, GameUtil.GetTranslation("获得新物品"), "" });
        }
        else
        {
            Singleton<UIManager>.Instance.ShowTips("没有新物品可以分享");
        }
    }
}
