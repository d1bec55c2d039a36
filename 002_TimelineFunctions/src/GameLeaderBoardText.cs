/*
 * Shows one scoreboard row: rank, name, kills and score from a ScoreBehaviour. It blanks all four
 * texts for null and tints the row with myColor for the local player or white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameLeaderBoardText : MonoBehaviour
{
    public Text rankText;
    public Text nameText;
    public Text killText;
    public Text scoreText;

    public Color myColor;

    public void SetData(ScoreBehaviour data)
    {
        // Blanking leaves the text colors as they were.
        if (data == null)
        {
            rankText.text = "";
            nameText.text = "";
            scoreText.text = "";
            killText.text = "";
            return;
        }
        rankText.text = data.rank.ToString();
        nameText.text = data.displayName;
        scoreText.text = data.score.ToString();
        killText.text = data.kill.ToString();
        SetColor(data.isLocalPlayer ? myColor : Color.white);

    }

    public void SetColor(Color color)
    {
        rankText.color = color;
        nameText.color = color;
        scoreText.color = color;
        killText.color = color;
    }
}
