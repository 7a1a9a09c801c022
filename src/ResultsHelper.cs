using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The race's results: one item per player of the room, kept for the whole race so a results
/// row can stay tied to it, sorted by finish time.
/// </summary>
public class ResultsHelper : MonoBehaviour
{
    /// <summary>
    /// One results row: a player, or a ghost's time. Finished items (time above 0) come first,
    /// fastest first; the others (0 did not finish, below 0 disconnected) after them.
    /// </summary>
    public class Item : IComparable<Item>
    {
        public MyPlayer player;
        public float TotalTime;
        public bool isGhost;

        /// <summary>
        /// Not 0 when the player was found cheating.
        /// </summary>
        public int isCheat;

        public int Rank;
        public int DeltaRank;
        public Sprite Icon;

        public Item(MyPlayer player)
        {
            this.player = player;
        }

        public int ID { get { return player.ID; } }
        public string Username { get { return player.Username; } }
        public bool IsMe { get { return player.IsMe; } }

        public int CompareTo(Item other)
        {
            bool finished = TotalTime > 0;
            bool otherFinished = other.TotalTime > 0;
            if (finished != otherFinished)
            {
                return finished ? -1 : 1;
            }
            return finished ? TotalTime.CompareTo(other.TotalTime) : 0;
        }
    }

    public static ResultsHelper Instance;

    readonly Dictionary<MyPlayer, Item> items = new Dictionary<MyPlayer, Item>();

    void Awake()
    {
        Instance = this;
        RankSystem.OnRankUpdate += OnRankUpdate;
    }

    void OnDestroy()
    {
        RankSystem.OnRankUpdate -= OnRankUpdate;
    }

    Item GetItem(MyPlayer player)
    {
        Item item;
        if (!items.TryGetValue(player, out item))
        {
            item = new Item(player);
            items[player] = item;
        }
        return item;
    }

    /// <summary>
    /// The local player's rank change after a ranked race.
    /// </summary>
    void OnRankUpdate(int deltaRank)
    {
        GetItem(MyPlayer.Me).DeltaRank = deltaRank;
    }

    /// <summary>
    /// The room's players' items, refreshed from the players and sorted.
    /// </summary>
    public List<Item> GetSortedList()
    {
        List<Item> list = new List<Item>();
        foreach (MyPlayer player in GameRoom.CurrentRoom.Players)
        {
            Item item = GetItem(player);
            item.TotalTime = player.TotalTime;
            item.Rank = player.Rank;
            item.isCheat = player.IsMe && Backend.YouAreCheat ? 1 : 0;
            list.Add(item);
        }
        list.Sort();
        return list;
    }
}
