using UnityEngine;

namespace TalroDor.SharingSystem
{
	/// <summary>
	/// Settings asset for Very Simple Share
	/// </summary>
	public class ShareSettings : ScriptableObject {
		/// <summary>
		/// The state of the share button.
		/// </summary>
		public ButtonShareState state;

		public bool androidForceSDCardPermission = true;
		public bool showButtonShareWhenSceneRestartIfScreenshotAvailable = true;
		public bool isShareFoldoutOpened = false;

		//Setup
		public static readonly string PATH = "Assets/_TalroDor/Very_Simple_Share/";
		public static readonly string NAME = "ShareSettings";
		/// <summary>
		/// Editor asset location, for example
		/// "Assets/_TalroDor/Very_Simple_Share/ShareSettings.asset".
		/// </summary>
		static string PathToAsset { get {return PATH + NAME + ".asset";}}
	}
}
