using LorviVio.ServiceClient;

namespace LorviVio.Player
{
	/// <summary>
	/// The application that installs, licenses and runs content modules: a distributed
	/// application with a content folder, an active module, progress reports and a web browser.
	/// </summary>
	internal interface IContentManager : IDistributed
	{
		string RootContentDirectory { get; }
		Content ActiveContent { get; }
		void UpdateProgress(int percentComplete);
		void UpdateProgress(string message);
		void BrowseTo(string url);
	}

	/// <summary>What the Player is doing; reported with errors.</summary>
	internal enum PlayerState { Starting, Ready, LoadingModule, ModuleOpen, Closing }

	/// <summary>How a content module wants the main window: with all its menus, or terse.</summary>
	internal enum UIMode { Full, Terse }

	/// <summary>The choices of the StartupDialog.</summary>
	internal enum StartActions { OpenProject, NewProject, BrowseContent }
}
