using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends' leaderboard of the time trial's track: the best time of the player and of each
/// friend, one TopPlayerItem row each in the server's order (best first), fetched as it opens. A
/// row's click shows its score in the time trial popup, to race or watch its ghost.
/// </summary>
public class LeaderboardMenuController : BaseMenuController
{
    public TopPlayerItem itemPrefab;
    public Transform itemRoot;

    public override void Init(Action<bool> callBack, params object[] args)
    {
        foreach (Transform row in itemRoot)
        {
            Destroy(row.gameObject);
        }
        HighscoreHelper.FetchFriendScores(LevelManager.Instance.GetSelectedLevel().SceneName, ShowScores);
    }

    void ShowScores(List<Highscore> scores)
    {
        foreach (Highscore score in scores)
        {
            TopPlayerItem item = Instantiate(itemPrefab, itemRoot);
            item.SetData(new TopPlayerItem.Data { player = true, name = score.player, score = score.time.HumanTime(true, false), onClick = () => PopupController.Instance.ShowTimeTrial(score, score.player, score.time.HumanTime(true, false), null) });
        }
    }
}
