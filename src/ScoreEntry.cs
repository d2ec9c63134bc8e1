/*
 * One leaderboard row. It fills in the rank, the name and a score formatted as points (Setup) or
 * as time (SetupTime), and shows the icon for spots 3 and below; SetMe whitens the name and score
 * for the player's own row.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ScoreEntry : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI labelName = null;
    [SerializeField] private TextMeshProUGUI labelId = null;
    [SerializeField] private TextMeshProUGUI labelScore = null;
    [SerializeField] private Image imgIcon = null;
    [SerializeField] private Color defaultTextColor;

    public void Setup(int spot, string user, uint score)
    {
        _Setup(spot, user, GameUtil.FormatScore(score));
    }

    public void SetScore(uint score)
    {
        labelScore.text = GameUtil.FormatScore(score);
    }

    public void SetupTime(int spot, string user, uint score)
    {
        // SetupTime takes a zero-based spot and adds one, while Setup uses spot as given;
        // SetupTime(0, ...) therefore shows rank 1 with the icon.
        _Setup(spot + 1, user, GameUtil.FormatTimeDetailed(score));
    }

    void _Setup(int spot, string user, string scoreText)
    {
        // The check is spot <= 3, so a spot of 0 or below also shows the icon.
        imgIcon.enabled = spot <= 3;
        labelName.text = user;
        labelId.text = spot.ToString();
        labelScore.text = scoreText;
    }

    public void SetIcon(Sprite icon)
    {
        imgIcon.sprite = icon;
    }

    internal void SetMe(bool isMe)
    {
        labelName.color = isMe ? Color.white : defaultTextColor;
        labelScore.color = isMe ? Color.white : defaultTextColor;
    }
}
