/*
 * Keeps a ranked scoreboard. Every 30th frame and on enable, it gathers every ScoreBehaviour in
 * the scene, sorts them by score descending and writes ranks. It then pushes the top maxCount into
 * row widgets under rankListTransform, plus a separate row for the local player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class GameLeaderBoard : MonoBehaviour
{
    public GameLeaderBoardText textPrefab;
    public GameLeaderBoardText myPlayeText;
    public Transform rankListTransform;

    public List<ScoreBehaviour> list = new List<ScoreBehaviour>();
    public int maxCount = 5;

    public List<GameLeaderBoardText> textList = new List<GameLeaderBoardText>();

    private IDisposable dataDisposable;
    private IDisposable destroyDisposable;

    void Start()
    {
        this.UpdateAsObservable()
        .SampleFrame(30) // 0.5s
        .Subscribe(x =>
        {
            UpdateAllPlayersScore();
        });
    }

    void OnEnable()
    {

        UpdateAllPlayersScore();

    }

    void OnDisable()
    {

    }

    // 更新所有玩家的积分并进行量排序
    public void UpdateAllPlayersScore()
    {
        list.Clear();
        foreach (ScoreBehaviour item in GameObject.FindObjectsOfType<ScoreBehaviour>())
        {
            list.Add(item);
        }
        // Sorts descending, so scores 30, 50 and 10 get ranks 2, 1 and 3. List.Sort is not stable,
        // so players with equal scores may swap places between refreshes.
        list.Sort(delegate (ScoreBehaviour p1, ScoreBehaviour p2)
        {
            return p2.score.CompareTo(p1.score);
        });
        for (int i = 0; i < list.Count; i++)
        {
            list[i].rank = i + 1;
        }
        UpdateUI();
    }


    // 更新UI
    public void UpdateUI()
    {
        // With no local player, model is null and the own-player row is blanked.
        ScoreBehaviour model = list.Find(x => x.isLocalPlayer);
        myPlayeText.SetData(model);
        if (rankListTransform != null)
        {
            for (int i = 0; i < maxCount; i++)
            {
                // Once the players run out, only rows that already exist are touched.
                if (list.Count <= i)
                {
                    // A row left from a departed player is blanked.
                    if (textList.Count > i)
                    {
                        textList[i].SetData(null);
                    }
                    continue;
                }
                // Rows are instantiated lazily and reused, so there are never more than maxCount
                // of them.
                if (textList.Count <= i)
                {
                    textList.Add(Instantiate(textPrefab, Vector3.zero, Quaternion.identity, rankListTransform));
                }
                textList[i].SetData(list[i]);
            }
        }
    }
}
