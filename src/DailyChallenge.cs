/*
 * Picks and tracks one daily time-trial challenge locally. Init decrypts a bundled text resource
 * into challenge definitions grouped by difficulty. GetChallengeInfo keeps the stored pick or
 * draws a new one matched to the player's rank, then returns it as a JSON envelope. The current
 * pick lives in Localfile and is persisted as JSON through the net cache manager, so
 * GetChallengeInfo must run before SetFinishChallenge or SetChallengeCompleted has anything to
 * update.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System;
using UnityEngine;

public class DailyChallenge:SingletonMono<DailyChallenge >
{
    JchallengeSave Localfile;

    string Key_Challenge_Info = "Key_Challenge_Info";
    Dictionary<int,List<Jchallenge>> metaInfo=new Dictionary<int, List<Jchallenge>>();

    public override void OnSingletonInit()
    {
        Init();
        Debug.LogFormat("DailyChallenge  OnSingletonInit");
        U2.Debugger.LogFormatColor("yellow","DailyChallenge  OnSingletonInit");
    }

    public void Init()
    {

        // Without the resource, metaInfo stays empty and GetRandomTask returns id 0.
        TextAsset resource = Resources.Load("challenges", typeof(TextAsset)) as TextAsset;
        if (resource == null)
        {
          return;
        }
        var src = SystemSafety.StringDecryptByDES(resource.ToString(), "<DES_KEY>", "<DES_IV>");
        // Records are split on carriage returns and fields on '|', in the order id, car JSON,
        // start, track, time target, laps, difficulty. A record with fewer than seven fields, or
        // with a non-numeric number, throws and stops the rest from loading.
        string[] groups = src.Split('\r');
        if (groups != null)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                string[] items = groups[i].Split('|');
                Jchallenge challenge = new Jchallenge();
                challenge.id = int.Parse(Regex.Unescape(items[0]));
                challenge.car = JsonUtility.FromJson<Jcar>(items[1]);
                challenge.start = items[2];
                challenge.track = items[3];
                challenge.timetarget = int.Parse(items[4]);
                challenge.laps = int.Parse(items[5]);
                challenge.difficulty = int.Parse(items[6]);
               
                // Definitions are bucketed by difficulty so that a draw looks only at the bucket
                // for the player's rank.
                if (!metaInfo.ContainsKey(challenge.difficulty))
                {
                    metaInfo[challenge.difficulty] = new List<Jchallenge>();
                }
                metaInfo[challenge.difficulty].Add(challenge);
            }
        }
    }

    int Cups
    {
        get
        {
            return PlayerHelper.GetRank;
        }
    }

    Jchallenge GetTask(int id)
    {
      foreach(var metainfos in metaInfo)
      {
        foreach (var data in metainfos.Value)
        {
          if (id == data.id)
          {
            return data;
          }
        }
      }
      return null;
    }

    public JchallengeSave MakeNewChallenge()
    {
        JchallengeSave save = new JchallengeSave();
        save.isCompleted = false;
        save.id = GetRandomTask();
        // The save is persisted immediately, so the next GetCurrentDailyInfo sees this pick.
        save.resetTime = U2.TimeUtils.GetDawnTimeLong();
        string json = JsonUtility.ToJson(save);
        Singleton<NetCacheDataManager>.Instance.setDailyChallengeInfo(json);
        return save;
    }


    void SaveChallenge()
    {
        if (Localfile != null)
        {
            string json = JsonUtility.ToJson(Localfile);
            Singleton<NetCacheDataManager>.Instance.setDailyChallengeInfo(json);
        }
    }


    bool NeedResetTask()
    {
        JchallengeSave save = GetCurrentDailyInfo();
        if (save == null)
        {
            return true;
        }
        // A negative result from IsToday forces a new challenge; zero or a positive result keeps
        // the stored one.
        long pastTime = U2.TimeUtils.IsToday(save.resetTime);
        if (pastTime < 0)
        {
            return true;
        }
        return false;
    }

    void ResetTaskData()
    {
        Localfile = MakeNewChallenge();
    }

    /// <summary>
    /// 随机任务
    /// </summary>
    int GetRandomTask()
    {
        int id = 0;

        int difficulty = 0;
        // Rank maps to difficulty: 4000 and up gives 3, 2500 to 3999 gives 2, 1000 to 2499 gives
        // 1, and anything lower gives 0; for example, rank 2700 draws from bucket 2.
        int cups = Cups;
        if (cups >= 4000)
        {
            difficulty = 3;
        }else if (cups >= 2500)
        {
            difficulty = 2;
        }
        else if (cups >= 1000)
        {
            difficulty = 1;
        }
        else
        {
            difficulty = 0;
        }


        int currentId = 0;
        JchallengeSave save = GetCurrentDailyInfo();
        if (save != null)
        {
            currentId = save.id;
        }

        List<Jchallenge> list;
        if (metaInfo.TryGetValue(difficulty,out list))
        {
            // The current challenge is taken out of the bucket so that the new draw cannot repeat
            // it.
            if (currentId != 0)
            {
                for(int i = 0; i < list.Count; i++)
                {
                  if(currentId == list[i].id)
                  {
                    list.RemoveAt(i);
                    break;
                  }
                }
            }
            
            System.Random random = new System.Random();
            // The upper bound of Next is exclusive, so index runs from 0 to Count - 1.
            int index = random.Next(0, list.Count);
            id = list[index].id;
        }
        return id;
    }

    JchallengeSave GetCurrentDailyInfo()
    {
        var json = Singleton<NetCacheDataManager>.Instance.getDailyChallengeInfo();
        if (!string.IsNullOrEmpty(json))
        {
            return JsonUtility.FromJson<JchallengeSave>(json);
        }
        return null;
    }

    public string GetChallengeInfo()
    {
        if (NeedResetTask())
        {
            ResetTaskData();
        }
        else
        {
            Localfile = GetCurrentDailyInfo();
        }
        JchallengeAll all = new JchallengeAll();

        // Localfile cannot be null here, because NeedResetTask returns false only when a stored
        // save exists.
        Jchallenge info = GetTask(Localfile.id);
        if (info != null)
        {
            // The definition object from metaInfo is updated in place: it gets the completion
            // flag, GetTimeLeft's value up to the day after resetTime divided by 1000, and a start
            // field replaced by the formatted reset time.
            info.isCompleted = Localfile.isCompleted;
            info.timeleft = U2.TimeUtils.GetTimeLeft(U2.TimeUtils.GetNextDay(Localfile.resetTime)) / 1000;
            info.start = U2.TimeUtils.GetFormatTime(Localfile.resetTime); 
        }
        // When no definition matches the id, challenge is serialized as null.
        all.challenge = info;
        return JsonUtility.ToJson(all);
    }

    /// <summary>
    /// Marks completion without any time check and persists it, provided a pick is loaded.
    /// </summary>
    public void SetChallengeCompleted()
    {
        if (Localfile!=null)
        {
            Localfile.isCompleted = true;
            SaveChallenge();
        }
    }


    /// <summary>
    /// 完成挑战
    /// </summary>
    public bool SetFinishChallenge(float time)
    {
        // Returns true only the first time a finish at or under the target is reported; with
        // target 60, a time of 58 returns true and saves, a second 58 returns false, and 61
        // returns false.
        if (Localfile == null)
        {
            return false;
        }
        Jchallenge info = GetTask(Localfile.id);
        if (info != null)
        {
            if (time > info.timetarget)
            {
                return false;
            }
            else
            {
                if (!Localfile.isCompleted)
                {
                    Localfile.isCompleted = true;
                    SaveChallenge();
                    return true;
                }
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    #region class

    [Serializable]
    public class JchallengeSave
    {
        public int id;
        public bool isCompleted;
        public long resetTime;
    }


    [Serializable]
    public class Jcar
    {
        public string car;
        public string upgrades;
    }

    [Serializable]
    public class Jchallenge
    {
        public int difficulty;
        public int id;
        public int timetarget;
        public Jcar car;
        public string start;
        public long timeleft;
        public int laps;
        public string track;
        public bool isCompleted;
    }
    [Serializable]
    public class JchallengeAll
    {
        public string status = "ok";
        public Jchallenge challenge;
    }
    #endregion
}  
