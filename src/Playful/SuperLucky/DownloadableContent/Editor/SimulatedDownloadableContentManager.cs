using System.Collections.Generic;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.UserManagement;
using UnityEngine;

namespace Playful.SuperLucky.DownloadableContent.Editor
{
	/// <summary>
	/// Simulates triggering events to control DLC entitlements in the Unity editor.
	/// </summary>
	public class SimulatedDownloadableContentManager : IDownloadableContentManager
	{
		/// <summary>
		/// Static and public so editor tools can toggle ownership; every id here must be a
		/// DlcPackageId the state manager handles.
		/// </summary>
		public static Dictionary<DownloadableContentStateManager.DlcPackageId, bool> DlcStatuses = new Dictionary<DownloadableContentStateManager.DlcPackageId, bool>
		{
			{ DownloadableContentStateManager.DlcPackageId.Dlc1, false },
			{ DownloadableContentStateManager.DlcPackageId.Dlc2, false },
			{ DownloadableContentStateManager.DlcPackageId.SwitchPreorder, false },
		};

		private static List<SimulatedDownloadableContentPackage> _packages;

		public void Dispose()
		{
		}

		public void Initialize()
		{
			// Acts as a notifier for all resources that need to know about a manager,
			// e.g. for when a package is queried, a SimulatedDownloadableContentPackage is provided.
			RefreshPlatformPackages();
		}

		public void RefreshPlatformPackages()
		{
			// Each refresh builds fresh packages and always sends a found event for every entry,
			// unlike the Steam manager.
			_packages = new List<SimulatedDownloadableContentPackage>();

			foreach (KeyValuePair<DownloadableContentStateManager.DlcPackageId, bool> pair in DlcStatuses)
			{
				SimulatedDownloadableContentPackage ret = new SimulatedDownloadableContentPackage {DlcId = pair.Key};
				// <see cref="DownloadableContentStateManager.OnDlcFound"/> references the passed instance,
				// instead of calling a "sub-manager" or "dedicated handler" with that instance.
				ret.UpdateFromPlatformData(this, null);
				_packages.Add(ret);
				
				ApplicationEvents.Node.SendEvent(new DownloadableContentPackageFoundEvent(ret));
			}
		}

		public void ShowPlatformProductDetails(IUser user, DownloadableContentStateManager.DlcPackageId packageId)
		{

		}
	}

	public class SimulatedDownloadableContentPackage : IDownloadableContentPackage
	{
		public object PlatformData { get => null; }
		public bool IsLicensed { get; private set; }
		public string Description { get; private set; }
		public string DisplayName { get; private set; }
		public string ProductId { get => null; }
		public string ContentId { get => null; }
		public DownloadableContentStateManager.DlcPackageId DlcId { get; set; }
		
		public void UpdateFromPlatformData(IDownloadableContentManager manager, object platformData)
		{
			if (SimulatedDownloadableContentManager.DlcStatuses == null || SimulatedDownloadableContentManager.DlcStatuses.Count == 0)
			{
				return;
			}
			
			// Throws KeyNotFoundException if DlcId is missing from DlcStatuses.
			IsLicensed = SimulatedDownloadableContentManager.DlcStatuses[DlcId];
			
			Description = $"Dlc {DlcId} simulated through SimulatedDownloadableContentPackage";
			DisplayName = $"Simulated {DlcId}";
		}
	}
}
