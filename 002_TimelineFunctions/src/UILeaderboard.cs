/*
 * Fetches leaderboard records from Nakama and renders them. Start requests one board by a
 * hard-coded id. UpdateData pulls up to 100 records and stores them on the configured
 * UILeaderboardData whose resolved id matches; UpdateUI then rebuilds its rows and the player's
 * own row.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UILeaderboard : MonoBehaviour {
    public List<UILeaderboardData> allLeaderboardList = new List<UILeaderboardData>();

    // Start is called before the first frame update
    void Start() {
        UpdateData("b8d9f500-d8dd-4ac9-854b-ab3be6796fba");
    }

    public async void UpdateData(string leaderboardId) {
        var result = await Singleton<NakamaManager>.Instance.Client.ListLeaderboardRecordsAsync(Singleton<NakamaManager>.Instance.Session, leaderboardId, null, null, 100, null);
        UILeaderboardData data = allLeaderboardList.Find(x => leaderboardId.Equals(x.getLeaderboardId()));
        // Records for a board with no matching entry in allLeaderboardList are dropped.
        if (data != null) {
            data.records = result.Records.ToList();
            UpdateUI(data);
        }
    }

    public void UpdateUI(UILeaderboardData data) {
        GameUtil.Clear(data.rankListTransform);
        foreach (var record in data.records) {
            UILeaderBoardText text = Instantiate<UILeaderBoardText>(data.textPrefab, Vector3.zero, Quaternion.identity, data.rankListTransform);
            text.SetRecord(record);
        }

        // Searches only the fetched records, so a player ranked below the first 100 gets null and
        // a blank own row.
        var myPlayerRecord = data.records.Find(x => Singleton<GameDataManager>.Instance.IsMine(x.OwnerId));
        data.myPlayeText.SetRecord(myPlayerRecord);
    }
}

[System.Serializable]
public class UILeaderboardData {
    public string name;
    public UILeaderBoardText textPrefab;
    public UILeaderBoardText myPlayeText;
    public Transform rankListTransform;
    public List<Nakama.IApiLeaderboardRecord> records;

    public string getLeaderboardId() {
        // Config names are gameName, an underscore, then this entry's name; if none matches, the
        // id is null.
        GameLeaderboardConfig leaderboardConfig = Singleton<GameDataManager>.Instance.gameConfig.leaderboard.Find(x => x.name.Equals(Singleton<GameDataManager>.Instance.gameName + "_" + name));
        if (leaderboardConfig != null) {
            return leaderboardConfig.id;
        }
        return null;
    }

}
