using System.Collections.Generic;

/// <summary>
/// One reported player: their ID, the car they drove and the ticked reasons, as sent to the
/// server's complaints list.
/// </summary>
public class Complaint
{
    public int id;
    public string CarName;
    public List<int> reason;
}
