using System;

namespace Playful.SuperLucky.DownloadableContent
{
	/// <summary>
	/// This interface defines what other aspects of the game assume any downloadable content package will have. It is intentionally stripped down
	/// so that game code can more generically handle different platform APIs.
	/// </summary>
	public interface IDownloadableContentPackage
	{
		/// <summary>
		/// Each platform will have their own object they can store here. No game code should sniff specific implementation details
		/// from this, instead, it should use it to "UpdateFromPlatformData."
		/// </summary>
		Object PlatformData { get; }

		/// <summary>
		/// Returns whether or not this package is licensed (ready to play) or not.
		/// </summary>
		bool IsLicensed { get; }

		/// <summary>
		/// Platform localized description string.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Platform localized name of the package
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// The platforms productId for this package.
		/// </summary>
		string ProductId { get; }

		/// <summary>
		/// The internal id for this package.
		/// </summary>
		string ContentId { get; }

		/// <summary>
		/// The internal agnostic DLC id used to reference ourselves as well as PS4
		/// </summary>
		DownloadableContentStateManager.DlcPackageId DlcId { get; }

		/// <summary>
		/// Called by the manager with data it retrieved from the platform, should cause internal state to be updated.
		/// </summary>
		void UpdateFromPlatformData(IDownloadableContentManager manager, Object platformData);
	}
}
