using UnityEngine;

/// <summary>
/// A worm of the map that peeks out of its hole and hides again. Listeners of StateChanged are
/// told each change of its state with the old and the new one.
/// </summary>
public class Worm : MonoBehaviour
{
	public enum WormState
	{
		Hidden,
		Appearing,
		Visible,
		Hiding
	}

	private WormState state = WormState.Hidden;

	public event WormStateChangeHandler StateChanged;

	public WormState State
	{
		get { return state; }
		set
		{
			if (state == value)
			{
				return;
			}
			WormState oldState = state;
			state = value;
			if (StateChanged != null)
			{
				StateChanged(this, oldState, value);
			}
		}
	}
}
