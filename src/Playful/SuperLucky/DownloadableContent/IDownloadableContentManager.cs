using System;
using Playful.SuperLucky.UserManagement;

namespace Playful.SuperLucky.DownloadableContent
{
	/// <summary>
	/// This interface is responsible for communicating properly with the platform DLC system.
	/// It internally handles caching the results of platform DLC so that they can be quickly accessed at a later time.
	/// It also handles interfacing with the entitlement system (when applicable).
	/// </summary>
	public interface IDownloadableContentManager : IDisposable
	{
		/// <summary>
		/// Will cause the manager to re-query the platform for new product information. When it is done, it results
		/// in packages being updated themselves and triggered the DLC manager to handle the new information.
		/// </summary>
		void RefreshPlatformPackages();

		/// <summary>
		/// This will be called when the DLC target gets the player. It should display the store page for the purchasable DLC.
		/// </summary>
		void ShowPlatformProductDetails(IUser user, DownloadableContentStateManager.DlcPackageId packageId);

		/// <summary>
		/// Initializes this DLC manager, causing its data to be synced up with the platform as well as registering events.
		/// </summary>
		void Initialize();
	}
}
