using SimpleJson;

/// <summary>
/// The pay activity: paying reaches its rewards, such as the PAY skins. It opens at a player
/// level.
/// </summary>
public class PayActivity : BaseActivity
{
    public class Conditions
    {
        public int openLevel;
    }

    public Conditions conditions = new Conditions();

    /// <summary>
    /// Reads {"id": number, "conditions": {"openLevel": number}}.
    /// </summary>
    public override void Parse(JsonObject jsonObject)
    {
        type = ActivityType.Pay;
        id = jsonObject.GetInt("id", 0);
        conditions.openLevel = jsonObject.GetJson("conditions").GetInt("openLevel", 0);
    }
}
