/// <summary>
/// Receives a worm together with its previous and its new state.
/// </summary>
public delegate void WormStateChangeHandler(Worm w, Worm.WormState oldState, Worm.WormState newState);
