/*
 * Describes one row of the item table, with a cached link to its resource row. It also has helpers
 * that read the item's value string by item type: Car, Diamond and Key items hold one value, and
 * CarSkin holds two values joined by '#'.
 */
using System;
using System.Linq;
using SimpleJson;
using System.Collections.Generic;

[Serializable]
[DataFromJson(typeof(ItemDataList), jsonPath = "Assets/DataTables/Json/ItemData.json", assetPath = "Assets/DataTables/Asset/ItemDataList.asset")]
public class ItemData
{
    public int id;
    public int resourcesId;
    public ItemType itemType;
    public string itemValue;
    public string nameId1;
    public string nameId2;
    public string nameId3;
    public string describe;

    private ResourceData _resourceData;

    /// <summary>
    /// The cache is fetched again when it is null or its id no longer matches resourcesId, so a
    /// changed resourcesId is picked up on the next read.
    /// </summary>
    public ResourceData ResourceData
    {
        get
        {
            if (_resourceData == null || _resourceData.id != resourcesId)
            {
                _resourceData = LocalDataManager.Instance.GetResourceDataById(resourcesId);
            }
            return _resourceData;
        }
    }

    /// <summary>
    /// Any other item type leaves value untouched. Convert.ChangeType throws if itemValue cannot
    /// become T, for example "abc" as int.
    /// </summary>
    public void GetItemValueByType<T>(ref T value)
    {
        switch (itemType)
        {
            case ItemType.Car:
            case ItemType.Diamond:
            case ItemType.Key:
                value = (T)Convert.ChangeType(itemValue, typeof(T));
                break;
        }
    }

    /// <summary>
    /// For a CarSkin item with itemValue "3#7" and T as int, value1 gets 3 and value2 gets 7. Any
    /// other number of pieces, or any other type, leaves both unchanged.
    /// </summary>
    public void GetItemValueByType<T>(ref T value1, ref T value2)
    {
        switch (itemType)
        {
            case ItemType.CarSkin:
                string[] valueArray = itemValue.Split('#');
                if (valueArray.Length == 2)
                {
                    value1 = (T)Convert.ChangeType(valueArray[0], typeof(T));
                    value2 = (T)Convert.ChangeType(valueArray[1], typeof(T));
                }
                break;
        }
    }

    /// <summary>
    /// True when every element of ListB has an equal element in ListA; an empty ListB gives true.
    /// </summary>
    private bool IsContainsAll<T>(List<T> ListA, List<T> ListB)
    {
        return ListB.All(b => ListA.Any(a => a.Equals(b)));
    }

    public bool IsEqualsItemValue(List<string> valueList)
    {
        // valueList must hold the '#'-separated pieces, for example ["3","7"] for "3#7".
        return U2.Utils.ListEqules(valueList, new List<string>(itemValue.Split('#')));
    }
}
