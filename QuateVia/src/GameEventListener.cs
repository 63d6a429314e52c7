using QuateVia.game;

/// <summary>
/// A listener of one kind of game event (mouse and item events sent by EventDispatcher).
/// </summary>
public delegate void GameEventListener<T>(T gameEvent) where T : BaseEvent;
