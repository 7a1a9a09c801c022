/*
 * Keeps a list of T records in a Unity asset and fills it either from a ready list of objects or
 * by decoding a JSON object whose values each become one T. Decoding goes through ParseRawManual,
 * which hands each value to ConvertData. ConvertData builds a T by reflection, matching each JSON
 * key to a public field, first by field name and then by FieldAlias. Both fill paths clear
 * dataList first, so each call replaces the contents rather than appending to them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Collections;
using Facebook.MiniJSON;

// ScriptableObject that saves parsed data 
public class AssetData<T> : ScriptableObject
{
    public List<T> dataList = new List<T>();

    // Return the type of the data list(each element is 1 object)
    public Type DataType()
    {
        return typeof(T);
    }

    // Store a list of object
    public void FillWithList(List<object> list)
    {
        dataList.Clear();
        foreach (object obj in list)
        {
            // Each element must already be a T; a failed cast throws and leaves dataList holding
            // only the items added before it.
            dataList.Add((T)obj);
        }
    }

    // Manual parse an interruptable Chinese-removed json string
    public virtual void ParseRawManual(string jsonString)
    {
        dataList.Clear();
        JsonHashtable hashTable = JsonUtils.jsonDecode(jsonString) as JsonHashtable;
        foreach (var value in hashTable.ValueList)
        {
            // Only the values of the decoded table are kept and their keys are dropped, so each
            // value must itself be a table describing one record.
            dataList.Add((T)ConvertData(value));
        }
    }

    // Convert a json data object to an object of Type T by its Field(100% match)
    protected virtual object ConvertData(object go)
    {        
        Hashtable hashTable = go as Hashtable;
        Type type = DataType();
        // For a class, T needs a public parameterless constructor; for a struct, this is a boxed
        // instance, and the SetValue calls below write into that box, which is what gets returned.
        object newData = Activator.CreateInstance(type);
        foreach (string jsonKeyName in hashTable.Keys)
        {
            FieldInfo fieldInfo = type.GetField(jsonKeyName);
            if (fieldInfo == null)
            {
                fieldInfo = FieldAliasAttribute.GetFieldInfoByAliasName(newData, jsonKeyName);
            }
            if (fieldInfo == null)
            {
                Debug.LogError(type + " has no field named " + jsonKeyName + " !(Did you use a correct FieldAlias?)");
                // A key that matches no field is logged and skipped, so the remaining keys still
                // fill the record.
                continue;
            }
            object value = hashTable[jsonKeyName];
            // A JSON array is copied into a typed array only when the field is string[], int[] or
            // float[]; an array bound to any other field type leaves that field at its default.
            if (value is ArrayList)
            {
                if (fieldInfo.FieldType == typeof(string[]))
                {
                    string[] strArray = (value as ArrayList).ToArray(typeof(string)) as string[];
                    fieldInfo.SetValue(newData, strArray);
                }
                if (fieldInfo.FieldType == typeof(int[]))
                {
                    int[] intArray = (value as ArrayList).ToArray(typeof(int)) as int[];
                    fieldInfo.SetValue(newData, intArray);
                }
                if (fieldInfo.FieldType == typeof(float[]))
                {
                    float[] floatArray = (value as ArrayList).ToArray(typeof(float)) as float[];
                    fieldInfo.SetValue(newData, floatArray);
                }
            }
            else
            {
                // Scalars are assigned exactly as decoded, with no parsing, so a decoded value
                // whose type does not fit the field makes SetValue throw.
                fieldInfo.SetValue(newData, value);
            }
        }
        return newData;
    }
}
