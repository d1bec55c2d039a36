/*
 * One leaderboard row. SetRecord copies the rank, name, subscore and score into four labels,
 * coloring them with myColor when the record belongs to the current player and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Nakama;

public class UILeaderBoardText : MonoBehaviour
{
    public Text rankText;

    public Text nameText;
    public Text killText;
    public Text scoreText;

    public Color myColor;

    public void SetRecord(IApiLeaderboardRecord record)
    {
        // A null record, such as a player missing from the fetched list, blanks all four labels
        // and leaves their colors unchanged.
        if (record == null)
        {
            rankText.text = "";
            nameText.text = "";
            killText.text = "";
            scoreText.text = "";
        }
        else
        {
            rankText.text = record.Rank;
            nameText.text = record.Username;
            killText.text = record.Subscore;
            scoreText.text = record.Score;

            SetColor(Singleton<GameDataManager>.Instance.IsMine(record.OwnerId) ? myColor : Color.white);
        }
    }

    public void SetColor(Color color)
    {
        rankText.color = color;
        nameText.color = color;
        scoreText.color = color;
        killText.color = color;
    }

}
