using System.Collections;

/// <summary>
/// A listener of EventManager; it runs as a coroutine.
/// </summary>
public delegate IEnumerator EventCallback(IEvent ievent);
