/*
 * Maps Steam DLC app ids to the game's DlcPackageId values and keeps one cached package object per
 * app id. Initialize registers a DlcInstalled_t callback and then refreshes, and each install
 * refreshes again. Every refresh walks Steam's DLC list, points each cached package at its app id,
 * and sends a found event only the first time an app id is seen. ShowPlatformProductDetails
 * searches the cached packages by DlcPackageId, so it finds nothing until a refresh has matched
 * that package.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UserManagement;
using Playful.Unity.Debug;
using Steamworks;

namespace Playful.SuperLucky.DownloadableContent.Steam
{
	public class SteamDownloadableContentManager : IDownloadableContentManager
	{
		/// <summary>
		/// Keys are app ids as decimal strings, looked up with ProductId upper-cased in the
		/// invariant culture; SwitchPreorder has no entry, so it is never assigned here.
		/// </summary>
		private static readonly Dictionary<string, DownloadableContentStateManager.DlcPackageId> _packageIdMap = new Dictionary<string, DownloadableContentStateManager.DlcPackageId>
		{
			{"849930", DownloadableContentStateManager.DlcPackageId.Dlc1},
			{"849931", DownloadableContentStateManager.DlcPackageId.Dlc2},
		};
		
		private Dictionary<string, SteamDownloadableContentPackage> _packages = new Dictionary<string, SteamDownloadableContentPackage>();

		public void RefreshPlatformPackages()
		{
			int count = SteamApps.GetDLCCount();

			for (int i = 0; i < count; i++)
			{
				// 128 is the buffer size given for the DLC name, which is then not used.
				if (!SteamApps.BGetDLCDataByIndex(i, out AppId_t appId, out bool available, out string name, 128))
				{
					DebugPlayful.LogError("Failed to retrieve valid DLC info for index " + i);
					continue;
				}

				SteamDownloadableContentPackage ret = GetOrAddPackageById(appId.ToString(), out bool isNew);
				ret.UpdateFromPlatformData(this, appId);

				DownloadableContentStateManager.DlcPackageId packageId;
				if (!_packageIdMap.TryGetValue(ret.ProductId.ToUpper(CultureInfo.InvariantCulture), out packageId))
				{
					DebugPlayful.LogError("Could not match package identifier for AppId: " + ret.ProductId);
					// An unmatched app id ends the whole loop, so later indices are skipped this
					// refresh; its package stays cached with the default DlcId.
					break;
				}

				ret.DlcId = packageId;
				
				// Existing packages raise no event again, but their IsLicensed is read live from
				// Steam, so license changes still show.
				if (isNew)
				{
					ApplicationEvents.Node.SendEvent(new DownloadableContentPackageFoundEvent(ret));
				}
			}
		}

		public void ShowPlatformProductDetails(IUser user, DownloadableContentStateManager.DlcPackageId packageId)
		{
			if (!SteamUtils.IsOverlayEnabled())
			{
				UiDialogueBox.ShowDialogue("steam_overlayrequired_storefunction");
				return;
			}

			if (packageId == DownloadableContentStateManager.DlcPackageId.None)
			{
				return;
			}

			// With no match, FirstOrDefault yields a default pair whose Value is null, which the
			// next check catches.
			SteamDownloadableContentPackage selectedContent = _packages
				.FirstOrDefault(kvp => kvp.Value.DlcId == packageId).Value;

			if (selectedContent == null)
			{
				return;
			}

			SteamFriends.ActivateGameOverlayToStore(selectedContent.AppId, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
		}

		public void Initialize()
		{
			// The callback object must stay referenced to keep receiving installs; each install
			// triggers a full refresh, as does initializing.
			_dlcInstalled = Callback<DlcInstalled_t>.Create(OnDlcInstalled);
			RefreshPlatformPackages();
		}

		public void Dispose()
		{
		}

		private Callback<DlcInstalled_t> _dlcInstalled;

		private void OnDlcInstalled(DlcInstalled_t pCallback)
		{
			RefreshPlatformPackages();
		}

		/// <summary>
		/// Returns the cached package for the id, or creates, stores and returns an empty one,
		/// setting isNew so the caller knows to announce it.
		/// </summary>
		private SteamDownloadableContentPackage GetOrAddPackageById(string id, out bool isNew)
		{
			isNew = false;

			if (!_packages.TryGetValue(id, out SteamDownloadableContentPackage ret))
			{
				isNew = true;

				ret = new SteamDownloadableContentPackage();
				_packages.Add(id, ret);
			}

			return ret;
		}
	}
}
