/*
 * Hands the shared PlayerAvatar to the SkinColorChooser and to each BaseColorChooser below it in
 * Awake, and the player data through SetPlayer. While enabled with useESCHandler set, it listens
 * for GInput's Escape event. On Escape it invokes onESCPressedEvent and returns true to mark the
 * press handled.
 */
using UnityEngine;
using UnityEngine.Events;
using QuateVia.player;
using QuateVia.avatar.customization;

namespace QuateVia.avatar.customization
{

	public class ColorChoosers : MonoBehaviour
	{
		[SerializeField]
		protected PlayerAvatar avatar;
		[SerializeField]
		private bool useESCHandler;
		[SerializeField]
		private UnityEvent onESCPressedEvent;


		private void Awake()
		{
			// An active SkinColorChooser child is required, because the next line uses the result
			// unchecked.
			SkinColorChooser skinColorChooser = GetComponentInChildren<SkinColorChooser>();
			skinColorChooser.avatar = avatar;

			var colorChoosers = GetComponentsInChildren<BaseColorChooser>();
			foreach (var i in colorChoosers)
			{
				i.avatar = avatar;
			}
		}


		private void OnEnable()
		{
			if (useESCHandler)
			{
				GInput.OnEscapePressedEvent += OnEscPressed;
			}
		}


		private void OnDisable()
		{
			if (useESCHandler)
			{
				GInput.OnEscapePressedEvent -= OnEscPressed;
			}
		}

		private bool OnEscPressed()
		{
			if (useESCHandler)
			{
				if (onESCPressedEvent != null)
				{
					onESCPressedEvent.Invoke();
				}
				return true;
			}
			return false;
		}


		internal void SetPlayer(Player player)
		{
			var colorChoosers = GetComponentsInChildren<BaseColorChooser>();
			foreach (var i in colorChoosers)
			{
				i.playerData = player;
			}
		}

	}
}
