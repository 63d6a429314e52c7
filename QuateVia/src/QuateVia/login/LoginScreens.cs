/*
 * Screens of the login flow, numbered from RegisterUser as 1 to intro as 6.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using QuateVia.player;
using QuateVia.connection;

namespace QuateVia.login {
	public enum LoginScreens {
		RegisterUser = 1,
		LoginUser = 2,
		ForgotPassword = 3,
		changePassword = 4,
		eula = 5,
		intro = 6,
	}
}
