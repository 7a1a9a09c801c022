/*
 * One reward drawn from a chest. A duplicate keeps its duplicateValue and gets a gold item of that
 * value as toSellItem. That gold item is created as new, so it carries no nested item of its own.
 */
using UnityEngine;

public class ChestItem
{
    public ChestItemType type;
    public string carName;
    public int value;
    public bool isNew;
    public bool carUnlocked;
    //for purchase success UI
    public int duplicateValue;
    //增加盲盒奖励出现非新物品时，转为金币

    public ChestItem toSellItem;
    public ChestItem(ChestItemType type, int value, string carName, bool isNew, bool carUnlocked, int duplicateValue)
    {
        this.type = type;
        this.value = value;
        this.carName = carName;
        this.isNew = isNew;
        this.carUnlocked = carUnlocked;

        this.duplicateValue = (isNew ? 0 : duplicateValue);
        
        if(!isNew)
        {
            toSellItem = new ChestItem(ChestItemType.GOLD,duplicateValue,string.Empty,true,false,0);
        }else
        {
            toSellItem = null;
        }
    }
    
}
