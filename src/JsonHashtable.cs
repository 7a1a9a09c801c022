using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A decoded JSON object: a Hashtable that remembers the order its keys were first set in.
/// </summary>
public class JsonHashtable : Hashtable
{
    readonly List<object> order = new List<object>();

    public override object this[object key]
    {
        get
        {
            return base[key];
        }
        set
        {
            if (!ContainsKey(key))
            {
                order.Add(key);
            }
            base[key] = value;
        }
    }

    /// <summary>
    /// The values in key order.
    /// </summary>
    public ArrayList ValueList
    {
        get
        {
            return new ArrayList(order.Select(key => base[key]).ToArray());
        }
    }
}
