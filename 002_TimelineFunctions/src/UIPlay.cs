/*
 * In-match screen with a periodic ping refresh and a confirmed exit.
 */
using UnityEngine;
using Doozy.Engine.UI;
using UniRx.Triggers;
using UniRx;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIPlay : MonoBehaviour {
    public Text pingText;

    void Start() {
        gameObject.GetOrAddComponent<ObservableUpdateTrigger>()
        .UpdateAsObservable().SampleFrame(6)
        .Subscribe(x => {
            UpdatePingUI();
        });
    }

    public void Disconnect() {
        var popup = Singleton<UIManager>.Instance.ShowConfirm("是否退出比赛");
        // The first button leaves the game and closes the popup; the second only closes it.
        popup.Data.SetButtonsCallbacks(new UnityEngine.Events.UnityAction[]{() => {
            Singleton<MatchCommunicationManager>.Instance.LeaveGame();
            popup.Hide();
        }, () => {
            popup.Hide();
        }});
    }

    public void UpdatePingUI() {
    }
}
