/// <summary>
/// An event that EventManager hands to the listeners registered under its name.
/// </summary>
public interface IEvent
{
    string Name();
}
