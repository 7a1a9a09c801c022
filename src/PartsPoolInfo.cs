/*
 * Reads a weighted pool of 15 part entries from one JSON row and draws parts from it by weight.
 * Parse sums the weights, then gives each entry a slice of [0,1), with the slices laid end to end.
 * GetPartsProbInfoByProb draws a number in that range and returns the entry whose slice holds it.
 * GetPartsInfosByProb repeats such draws to add distinct parts to a caller's list.
 */
using System;
using SimpleJson;
using System.Collections.Generic;

public class PartsPoolInfo
{
    public int id;
    public List<PartsProbInfo> partsProbInfos;
    public int totalProbValue;

    public void Parse(JsonObject jsonObject)
    {
        id = jsonObject.GetInt("id");
        partsProbInfos = new List<PartsProbInfo>();
        // Reads the columns part1 to part15 with their weights. Entries with weight 0 are kept but
        // get an empty slice, so weighted draws never pick them.
        for (int i = 1; i < 16; ++i)
        {
            PartsProbInfo partsProb = new PartsProbInfo();
            partsProb.Parse(jsonObject, i, ref totalProbValue);
            partsProbInfos.Add(partsProb);
        }
        U2.Debugger.LogFormatColor("yellow", "总权重值:{0}", totalProbValue);
        // Running lower bound: weights [2,1,1] out of 4 give the slices [0,0.5), [0.5,0.75) and
        // [0.75,1).
        float probabilityMin = 0;
        for (int i = 0; i < partsProbInfos.Count; ++i)
        {
            partsProbInfos[i].CalculateProbability(totalProbValue, ref probabilityMin);
        }
    }

    //随机
    public PartsInfo GetPartsInfoByRandom()
    {
        // Picks uniformly among all 15 entries, ignoring weights, so a zero-weight entry can come
        // up; the part lookup can return null.
        return LocalDataManager.Instance.GetPartsInfoById(partsProbInfos[UnityEngine.Random.Range(0, partsProbInfos.Count)].id);
    }

    //根据概率随机
    private PartsProbInfo GetPartsProbInfoByProb()
    {
        // Int Random.Range excludes totalProbValue, so the draw lies in [0,1) in steps of 1/total.
        // With a total of 4, drawing 3 gives 0.75, which lands in the third slice above. With a
        // total of 0, no slice matches and the method returns null.
        float randomProbability = (float)UnityEngine.Random.Range(0, totalProbValue) / (float)totalProbValue;
        for (int i = 0; i < partsProbInfos.Count; ++i)
        {
            if (partsProbInfos[i].IsInProbability(randomProbability))
            {
                return partsProbInfos[i];
            }
        }
        return null;
    }

    public void GetPartsInfosByProb(int num, List<PartsInfo> partsInfos)
    {
        int i = 0;
        // Stops early once no weighted, existing part is left that has not been drawn already.
        while (i < num && partsProbInfos.Exists(p => p.probValue > 0 && !partsInfos.Exists(x => x.id == p.id) && LocalDataManager.Instance.GetPartsInfoById(p.id) != null))
        {
            PartsProbInfo partsProbInfo = GetPartsProbInfoByProb();
            if (partsProbInfo == null)
            {
                // The draw repeats until num distinct, existing parts are added, or the pool has
                // none left to give.
                continue;
            }
            // A part already in the list, including one added by an earlier pool for the same
            // chest, is drawn again rather than counted.
            if (partsInfos.Exists(p => p.id == partsProbInfo.id))
            {
                continue;
            }

            // An entry whose part id has no PartsInfo is skipped without counting.
            PartsInfo partsInfo = LocalDataManager.Instance.GetPartsInfoById(partsProbInfo.id);
            if (partsInfo == null)
            {
                continue;
            }
            partsInfos.Add(partsInfo);
            ++i;
        }
    }
}
