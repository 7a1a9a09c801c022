using System;

/// <summary>
/// A row of the resource table, which item rows point at by id.
/// </summary>
[Serializable]
public class ResourceData
{
    public int id;
}
