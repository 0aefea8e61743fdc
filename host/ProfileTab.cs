/*
 * Assembles the profile tab's object tree in code. An inactive root carries the account
 * controller, with log-in, profile, forgot, recover and settings panels beneath it. Each panel
 * gets its controller, whose fields are filled with the labels, fields and scrollers made for it
 * and whose buttons call its methods by name; some buttons cross panels, calling the account
 * controller or the camera's hub and purchase scripts. Of the five panels, only log-in starts
 * active. At the end the panels are handed to the account controller, and the settings panel also
 * leaves through the out parameter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>The Profile tab of REMX_Hub: account, log-in, profile, forgot and recover, and settings panels.</summary>
	public static class ProfileTab
	{
		/// <summary>Builds the tab's panel under the canvas (inactive: the tab bar shows it) and returns it, with the settings panel.
		/// The canvas's parent must already hold `Main Camera` with its HubController and IAPManagerScript.</summary>
		public static GameObject Build(Transform canvas, Canvas mainCanvas, out GameObject settingsPanel)
		{
			// Find gives null if no `Main Camera` sits beside the canvas, and the profile panel's
			// last two buttons then fail with a null reference.
			Transform camera = canvas.parent.Find("Main Camera");
			GameObject panel = Ui.Node(canvas, "AccountPanel", false);
			var account = panel.AddComponent<AccountController>();

			GameObject login = Ui.Node(panel.transform, "LoginPanel");
			var loginCtrl = login.AddComponent<LoginController>();
			loginCtrl.usernameLoginField = Ui.Field(login.transform, "LoginEmail");
			loginCtrl.passwordLoginField = Ui.Field(login.transform, "LoginPassword");
			loginCtrl.errorText = Ui.Label(login.transform, "LoginError", "", false);
			Ui.Button(login.transform, "LoginButton", loginCtrl, "Login");
			Ui.Button(login.transform, "RegisterButton", loginCtrl, "RegisterButtonTapped");
			Ui.Button(login.transform, "FacebookButton", loginCtrl, "LoginWithFacebook");
			// This button calls the account controller, unlike the log-in panel's other buttons,
			// which call the log-in controller.
			Ui.Button(login.transform, "ForgotButton", account, "ForgotButtonTapped");
			Ui.Button(login.transform, "SupportButton", loginCtrl, "ContentSupportButton");

			GameObject profile = Ui.Node(panel.transform, "ProfilePanel", false);
			var profileCtrl = profile.AddComponent<ProfileController>();
			profileCtrl.mainCanvas = mainCanvas;
			profileCtrl.djayName = Ui.Label(profile.transform, "DjName");
			// The method is found by this string, so it must match the controller's method name
			// letter for letter.
			Ui.Button(profile.transform, "SettingsButton", profileCtrl, "SettingsButtonTappped");
			profileCtrl.highlightPill = Ui.Picture(profile.transform, "HighlightPill");
			profileCtrl.tracksScroller = Ui.Scroll(profile.transform, "TracksScroller", out profileCtrl.tracksScrollerContent);
			// Only the tracks scroller starts visible; the packs scroller stays inactive until its
			// tab is chosen.
			profileCtrl.packsScroller = Ui.Scroll(profile.transform, "PacksScroller", out profileCtrl.packsScrollerContent, active: false);
			// Both scrollers must already exist here, because Tab finds its scroller by name under
			// the profile panel; the tracks tab sits at x 0 and the packs tab at x 188.
			profileCtrl.tabs = new[] { Tab(profile, profileCtrl, "TracksTab", "tracks", 0f), Tab(profile, profileCtrl, "PacksTab", "packs", 188f) };
			// Each scroller's content RectTransform is stored as the argument of its scroll
			// listener, so the handler learns which list moved; packs use a handler of their own.
			profileCtrl.tracksScroller.GetComponent<ScrollRect>().onValueChanged.AddPersistentListener(profileCtrl, "ScrollRectScrolled", profileCtrl.tracksScrollerContent.GetComponent<RectTransform>());
			profileCtrl.packsScroller.GetComponent<ScrollRect>().onValueChanged.AddPersistentListener(profileCtrl, "PacksScrollRectScrolled", profileCtrl.packsScrollerContent.GetComponent<RectTransform>());
			profileCtrl.refreshIndicator = Ui.Node(profile.transform, "RefreshIndicator", false);
			profileCtrl.refreshText = Ui.Label(profileCtrl.refreshIndicator.transform, "RefreshText", "Pull down to refresh");
			profileCtrl.loadingIndicator = Ui.Picture(profile.transform, "LoadingIndicator");
			profileCtrl.noTracksButton = Ui.Button(profile.transform, "NoTracksButton", camera.GetComponent<HubController>(), "LoadCreateScene");
			profileCtrl.restorePurchaseButton = Ui.Button(profile.transform, "RestorePurchaseButton", camera.GetComponent<IAPManagerScript>(), "RestorePurchases");

			account.forgotPanel = Ui.Node(panel.transform, "ForgotPanel", false);
			account.resetEmailField = Ui.Field(account.forgotPanel.transform, "ResetEmail");
			Ui.Button(account.forgotPanel.transform, "ResetButton", account, "ResetPassword");
			Ui.Button(account.forgotPanel.transform, "ForgotBackButton", account, "LoginButtonTapped");
			account.forgotPopup = Ui.Node(account.forgotPanel.transform, "ForgotPopup", false);
			Ui.Label(account.forgotPopup.transform, "ForgotMessage", "If that address has an account, we have sent it a reset code");
			Ui.Button(account.forgotPopup.transform, "EnterCodeButton", account, "RecoverButtonTapped");

			account.recoverPanel = Ui.Node(panel.transform, "RecoverPanel", false);
			account.recoverCodeInput = Ui.Field(account.recoverPanel.transform, "RecoverCode");
			account.recoverPasswordInput = Ui.Field(account.recoverPanel.transform, "RecoverPassword");
			account.errorText = Ui.Label(account.recoverPanel.transform, "RecoverError", "", false);
			Ui.Button(account.recoverPanel.transform, "UpdatePasswordButton", account, "UpdatePassword");
			Ui.Button(account.recoverPanel.transform, "RecoverBackButton", account, "LoginButtonTapped");

			settingsPanel = Ui.Size(Ui.Node(panel.transform, "SettingsPanel", false), 750, 1334);
			var settings = settingsPanel.AddComponent<SettingsController>();
			settings.mainCanvas = mainCanvas;
			settings.dJName = Ui.Field(settingsPanel.transform, "SettingsDjName");
			settings.djNameError = Ui.Label(settingsPanel.transform, "DjNameError", "Please enter a DJ name without bad language", false);
			settings.emailAddress = Ui.Field(settingsPanel.transform, "SettingsEmail");
			settings.emailError = Ui.Label(settingsPanel.transform, "EmailError", "Please enter your email", false);
			settings.password = Ui.Field(settingsPanel.transform, "SettingsPassword");
			settings.passwordError = Ui.Label(settingsPanel.transform, "PasswordError", "Password must be at least 6 letters with uppercase and numbers", false);
			settings.generalError = Ui.Label(settingsPanel.transform, "GeneralError", "Sorry, your details could not be saved", false);
			Ui.Button(settingsPanel.transform, "UpdateButton", settings, "UpdateButtonTapped");
			Ui.Button(settingsPanel.transform, "TermsButton", settings, "TermsButtonTapped");
			// Log-out calls the profile controller, though the button sits on the settings panel.
			Ui.Button(settingsPanel.transform, "LogoutButton", profileCtrl, "LogoutButtonTapped");
			Ui.Button(settingsPanel.transform, "CloseButton", settings, "CloseButtonTapped");

			account.loginPanel = login;
			account.profilePanel = profile;
			// The same settings panel object goes to both the account and the profile controllers,
			// so either can show or hide it.
			account.settingsPanel = profileCtrl.settingsPanel = settingsPanel;
			return panel;
		}

		/// <summary>
		/// Makes one tab button that calls SetTabType with type and then TabButtonTapped with the
		/// tab itself, and links it to its scroller: "tracks" gives TracksScroller, and any other
		/// string gives PacksScroller. Find searches only the controller's own children, so a
		/// scroller not yet built makes .gameObject throw.
		/// </summary>
		static GameObject Tab(GameObject profile, ProfileController ctrl, string name, string type, float x)
		{
			GameObject tab = Ui.At(Ui.Button(profile.transform, name, ctrl, "SetTabType", type), x, 0);
			Ui.Also(tab, ctrl, "TabButtonTapped", tab);
			tab.AddComponent<Tab>().panel = ctrl.transform.Find(type == "tracks" ? "TracksScroller" : "PacksScroller").gameObject;
			return tab;
		}
	}
}
