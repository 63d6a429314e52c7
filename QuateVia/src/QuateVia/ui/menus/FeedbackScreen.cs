/*
 * Feedback menu. OnShowMenu clears the form and fills the email from the user name; for non-local
 * users it also hides that field. It loads any saved screenshot to offer as an optional
 * attachment. SendFeedback starts a coroutine that locks the form and menu input. The coroutine
 * sends the text, email, screenshot choice, the game's error log and the current level name. It
 * then shows an error dialog, or a success dialog whose closing returns to the previous menu.
 */
using System.Collections;
using QuateVia.camera;
using QuateVia.files;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ingame;
using TMPro;
using Assets.shared.Script.GBClient.Connection;

namespace QuateVia.ui.menus
{
	public class FeedbackScreen : BaseMenu
	{
		public Button submitButton;
		public TMP_InputField feedbackInput;
		public TMP_InputField emailInput;
		public Button backButton;
		public GameObject waitAnimation;
		public GameObject screenshotFrame;
		public RawImage screenshot;
		public Toggle screenshotToggle;

		public bool UserWantsToSendScreenshot
		{
		    get
		    {
		        return userWantsToSendScreenshot;
		    }
            set
		    {
		        userWantsToSendScreenshot = value;
		        if (screenshot != null)
		        {
		            // When unchecked, the preview is drawn as half-transparent grey; the value is
		            // stored even when no image is assigned.
		            screenshot.color = value ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f);
		        }
		    }
		}

        private bool userWantsToSendScreenshot = true;

		private bool haveScreenshot = false;

		void OnEnable()
		{
			// Paired with the removal in OnDisable so re-enabling the menu never adds the listener
			// twice.
			feedbackInput.onValueChanged.AddListener(ValidateInput);
			waitAnimation.SetActive(false);
		}

		void OnDisable()
		{
			feedbackInput.onValueChanged.RemoveListener(ValidateInput);
		}

		internal override void OnShowMenu()
		{
			feedbackInput.text = string.Empty;

			// Local users must type an email; for others the user name is sent as the email and
			// the field is hidden.
			if (UserHandler.Instance.CurrentUser.isLocal)
			{
				emailInput.text = string.Empty;
				emailInput.gameObject.SetActive(true);
			}
			else
			{
				emailInput.text = UserHandler.Instance.CurrentUser.UserName;
				emailInput.gameObject.SetActive(false);
			}
			
			submitButton.interactable = false;
			feedbackInput.interactable = true;
			emailInput.interactable = true;
			screenshotToggle.interactable = true;
			
			haveScreenshot = false;
			Texture2D shot = ScreenShotTaker.LoadScreenshot();
			if (shot)
			{ 
				screenshot.texture = shot;
				haveScreenshot = true;
			}

			screenshotFrame.SetActive(haveScreenshot);
			screenshotToggle.gameObject.SetActive(haveScreenshot);
			screenshotToggle.isOn = haveScreenshot;
		}

		void ValidateInput(string text)
		{
			// E.g. "   " keeps submit disabled, while any visible character enables it.
			submitButton.interactable = !string.IsNullOrEmpty(text.Trim());
		}

		void CloseForm()
		{
			MenuManager.Instance.BackToPreviousMenu();
		}

		public void SendFeedback()
		{
			if (!string.IsNullOrEmpty(feedbackInput.text))
			{
				StartCoroutine(SubmitFeedback(feedbackInput.text, emailInput.text));
			}
		}

		IEnumerator SubmitFeedback(string feedback, string email)
		{
			submitButton.interactable = false;
			feedbackInput.interactable = false;
			emailInput.interactable = false;
			screenshotToggle.interactable = false;
			backButton.interactable = false;
			// Blocks menu navigation during the upload; it is restored at the end in both
			// outcomes.
			MenuManager.Instance.ProcessInput = false;
			waitAnimation.SetActive(true);

			bool allowFeedback = true;
			string currentLevelName = null;
			if (GameHandler.Instance != null && GameHandler.Instance.CurrentLevel != null)
			{
				currentLevelName = GameHandler.Instance.CurrentLevel.FullName;
			}
			
			// The screenshot is attached only when one was loaded and the user left the option on.
			var sendOp = FeedbackSender.SendFeedback(feedback, email, haveScreenshot && UserWantsToSendScreenshot,
				Game.Instance.GetErrorLog(500), currentLevelName);
			
			// Waits for the request to complete before its result is read.
			yield return sendOp;

			var sender = sendOp.webRequest;
			if (sender.isHttpError || sender.isNetworkError)
			{
				Debug.LogError ("Failed to send feedback: " + sender.error);
				MenuManager.Instance.ShowErrorDialog (Language.Get ("feedBackScreen_submitFailedTitle"),
					Language.Get ("feedBackScreen_submitFailedText") + "(error: " + sender.error + ")");
			}
			else
			{
				Debug.Log ("Feedback sent!");
				MenuManager.Instance.ShowMessageDialog (Language.Get ("feedBackScreen_submitSuccessTitle"),
					Language.Get ("feedBackScreen_submitSuccessText"), CloseForm);
				// Keeps the form locked after success, so the same text cannot be resubmitted
				// while the dialog is open.
				allowFeedback = false;
			}

			waitAnimation.SetActive(false);
			submitButton.interactable = allowFeedback;
			feedbackInput.interactable = allowFeedback;
			emailInput.interactable = allowFeedback;
			screenshotToggle.interactable = allowFeedback;
			// The back button and menu input return in both outcomes, unlike the form fields.
			backButton.interactable = true;
			MenuManager.Instance.ProcessInput = true;
		}

	}
}
