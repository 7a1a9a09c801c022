using System;
using System.Collections.Generic;

/// <summary>
/// A comparer that orders by the function it is made with.
/// </summary>
public class FuncComparer<T> : IComparer<T>
{
    readonly Func<T, T, int> compare;

    public FuncComparer(Func<T, T, int> compare)
    {
        this.compare = compare;
    }

    public int Compare(T x, T y)
    {
        return compare(x, y);
    }
}
