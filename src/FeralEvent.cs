using System.Collections.Generic;

/// <summary>
/// A message to or from the game server: its command name, its type ("cast", "set" or "get"), an id
/// that a result carries back, and its data. The result and error of a request come back under
/// ResultName() and ErrorName().
/// </summary>
public class FeralEvent : IEvent
{
    private static int lastId;

    private string name;
    public string type;
    public string id;
    public Dictionary<object, object> data;

    public FeralEvent() : this(null, null)
    {
    }

    public FeralEvent(string name, string type) : this(name, type, new Dictionary<object, object>())
    {
    }

    public FeralEvent(string name, string type, Dictionary<object, object> data)
        : this(name, type, System.Threading.Interlocked.Increment(ref lastId).ToString(), data)
    {
    }

    public FeralEvent(string name, string type, string id, Dictionary<object, object> data)
    {
        this.name = name;
        this.type = type;
        this.id = id;
        this.data = data;
    }

    public string Name()
    {
        return name;
    }

    public string ResultName()
    {
        return name + "_result";
    }

    public string ErrorName()
    {
        return name + "_error";
    }
}
