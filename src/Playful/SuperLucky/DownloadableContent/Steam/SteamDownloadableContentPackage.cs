/*
 * Wraps one Steam DLC app id. License state and product id are not stored but queried from that id
 * on each access, and UpdateFromPlatformData sets the id by unboxing an AppId_t.
 */
using Steamworks;

namespace Playful.SuperLucky.DownloadableContent.Steam
{
	public class SteamDownloadableContentPackage : IDownloadableContentPackage
	{
		public AppId_t AppId;
		
		public bool IsLicensed { get => SteamApps.BIsDlcInstalled(AppId); }
		public string ProductId { get => AppId.ToString(); }
		public DownloadableContentStateManager.DlcPackageId DlcId { get; set; }

		public object PlatformData { get => null; }
		public string Description { get => null; }
		public string DisplayName { get => null; }
		public string ContentId { get => null; }

		public void UpdateFromPlatformData(IDownloadableContentManager manager, object platformData)
		{
			AppId =(AppId_t)platformData;
		}
	}
}
