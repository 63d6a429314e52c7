/*
 * Desk-style selector that shows the next level's name on the play button and starts it on click.
 * When the chooser has no level left, the button becomes a diploma and the player name and content
 * texts are shown. The sticker book button is hidden unless the UI settings enable it.
 */
using TMPro;

using QuateVia.GraphoTools.Localization;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia;
using QuateVia.game;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace QuateVia.levelselector
{
	public class DeskLevelSelector : BaseLevelSelector
	{
		[Header("DeskLevelSelector")]
		public GameObject levelButton;
		public TextMeshProUGUI headerText;
		public TextMeshProUGUI playerNameText;
		public TextMeshProUGUI contentText;
		public Sprite diploma;

		public GameObject stickerBook;

		protected override void Start()
		{
			base.Start();
			if (!GameSettings.uiSettings.showStickerBook)
			{
				stickerBook.SetActive(false);
			}
			else
			{
				stickerBook.AddEventListener<MouseClickedEvent>((e) => OpenStickerBook());
			}

			// Asks the chooser directly, so a queued level is not shown here, even though
			// StartNextLevel starts the queue head first.
			GameLevel levelToStart = GetNextLevel();
			if (levelToStart != null)
			{
				headerText.GetComponent<ComponentTranslator>().enabled = false;
				headerText.text = levelToStart.VisibleName;
				levelButton.AddEventListener<MouseClickedEvent>((e) => StartNextLevel());
			}
			else
			{
				// Out of levels, disable play button and show dimploma instead
				Image buttonImage = levelButton.GetComponent<Image>();
				if (buttonImage != null)
				{
					buttonImage.sprite = diploma;
				}
				playerNameText.gameObject.SetActive(true);
				contentText.gameObject.SetActive(true);
				// In this branch no click listener is added, and removing the transition stops the
				// button from reacting visually.
				levelButton.GetComponent<Button>().transition = Selectable.Transition.None;
			}
		}

		public GameLevel GetNextLevel()
		{
			var playLevels = GameSettings.levelSelection.levelChooser.FindNextPlayLevels(1, genericModuleChooser);
			if (playLevels != null && playLevels.Count > 0)
			{
				return playLevels[0];
			}
			return null;
		}

		private void OpenStickerBook()
		{
			Game.Instance.ActivateModule(SceneName.STICKER_SELECTOR);
		}

		protected internal override void ProcessLevelCheat()
		{
			Game.Instance.ActivateModule(SceneName.LEVEL_LIST_SELECTOR);
		}
	}
}
