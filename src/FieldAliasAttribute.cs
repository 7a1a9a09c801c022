using System;
using System.Reflection;

// Tags the alais of a Field, so in base.ConvertData, 
// When matching json entry to an object field, use this alais
// instead of the fieldInfo.Name
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class FieldAliasAttribute : Attribute
{
    public string AliasName;
    public FieldAliasAttribute(string alias)
    {
        AliasName = alias;
    }

    // check all the in the type to see if it has this aliasname
    public static FieldInfo GetFieldInfoByAliasName(object obj, string aliasName)
    {
        Type objType = obj.GetType();
        FieldInfo[] fieldInfos = objType.GetFields();
        foreach (FieldInfo field in fieldInfos)
        {
            // AllowMultiple is false, so at most one alias exists per field.
            FieldAliasAttribute[] attributes = field.GetCustomAttributes(typeof(FieldAliasAttribute), true) as FieldAliasAttribute[];
            if (attributes.Length > 0)
            {
                FieldAliasAttribute alias = attributes[0];
                if (alias.AliasName == aliasName)
                {
                    return field;
                }
            }
        }
        return null;
    }
}
