using UnityEngine;
using System;

// For an AssetDataObject, there are 3 modes:
// 1. Configurated to load from asset files. 
// 2. Assigned the path of a .json file
// 3. Used as a local data with no path, and assigned with data manually or through the assetdata generator
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
public class DataFromJsonAttribute : Attribute 
{
    public Type assetDataType;
    public string jsonPath;
    public string assetPath;
    /// <summary>
    /// Structs and classes may carry this attribute.
    /// </summary>
    public DataFromJsonAttribute(Type typeOfAssetData)
    {
        assetDataType = typeOfAssetData;
    }
}
