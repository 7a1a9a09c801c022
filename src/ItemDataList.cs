/*
 * Turns each raw row of the item table, given as a Hashtable, into an ItemData, and finds items by
 * id with a linear scan.
 */
using System;
using System.Collections;
using UnityEngine;

public class ItemDataList : AssetData<ItemData>
{
    protected override object ConvertData(object go)
    {
        Hashtable table = go as Hashtable;

        // Int fields are cast straight from the table, so a missing key throws. itemValue alone
        // goes through Convert.ChangeType, so a numeric cell becomes its string form.
        return new ItemData
        {
            id = (int)table["id"],
            resourcesId = (int)table["resourcesId"],
            itemType = (ItemType)(int)table["itemType"],
            itemValue = (string)Convert.ChangeType(table["itemValue"], typeof(string)),
            nameId1 = (string)table["nameId1"],
            nameId2 = (string)table["nameId2"],
            nameId3 = (string)table["nameId3"],
            describe = (string)table["describe"]
        };
    }

    /// <summary>
    /// Returns the first row with a matching id. An unknown id is logged as an error and returns
    /// null, so callers must check for null.
    /// </summary>
    public ItemData GetItemDataById(int id)
    {
        for (int i = 0; i < dataList.Count; ++i)
        {
            if (dataList[i].id == id)
            {
                return dataList[i];
            }
        }

        Debug.LogError(string.Format("The id = {0} is not found in the configuration file.", id));
        return null;
    }
}
