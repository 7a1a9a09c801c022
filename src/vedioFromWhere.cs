/// <summary>
/// Where a reward video button sits.
/// </summary>
public enum vedioFromWhere
{
    VEDIO_FROM_GARAGE,
    VEDIO_FROM_RESULT
}
