using UnityEngine;

namespace RemxHost
{
	/// <summary>The Profile tab of REMX_Hub: account, log-in, profile, forgot and recover, and settings panels.</summary>
	public static class ProfileTab
	{
		/// <summary>Builds the tab's panel under the canvas (inactive: the tab bar shows it) and returns it, with the settings panel.</summary>
		public static GameObject Build(Transform canvas, Canvas mainCanvas, out GameObject settingsPanel)
		{
			GameObject panel = Ui.Node(canvas, "ProfilePanel", false);
			settingsPanel = Ui.Node(panel.transform, "SettingsPanel", false);
			return panel;
		}
	}
}
