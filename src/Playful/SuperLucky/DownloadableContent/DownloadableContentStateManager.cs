using Playful.SuperLucky.Global;
using Playful.SuperLucky.UserManagement;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.DownloadableContent
{
	/// <summary>
	/// Provides an abstraction layer on top of <see cref="IDownloadableContentManager"/>.
	/// </summary>
	public class DownloadableContentStateManager : MonoBehaviour
	{
		/// <summary>
		/// Values are fixed per pack; the Steam and simulated managers map their own ids onto
		/// these, so renumbering changes that mapping.
		/// </summary>
		public enum DlcPackageId
		{
			None = 0,
			Dlc1 = 1,
			Dlc2 = 2,
			SwitchPreorder = 3,
		}

		public delegate void OnEntitlementsChangedDelegate();

		/// <summary>
		/// Static so listeners can subscribe before an instance exists; subscribers persist across
		/// scene reloads until they remove themselves.
		/// </summary>
		public static OnEntitlementsChangedDelegate OnEntitlementsChanged;
		
		/// <summary>
		/// Gets the <see cref="DownloadableContentStateManager"/> instance for the current scene.
		/// </summary>
		public static DownloadableContentStateManager Instance { get; private set; }

		private IDownloadableContentManager _manager;

		private IDownloadableContentPackage _dlc01;
		private IDownloadableContentPackage _dlc02;
		private IDownloadableContentPackage _switchPreorder;

		/// <summary>
		/// Returns null for None or any id without a case here, after logging; packs not yet
		/// reported by the manager are also null.
		/// </summary>
		private IDownloadableContentPackage GetDlcPackage(DlcPackageId packageId)
		{
			switch (packageId)
			{
				case DlcPackageId.Dlc1:
					return _dlc01;
				case DlcPackageId.Dlc2:
					return _dlc02;
				case DlcPackageId.SwitchPreorder:
					return _switchPreorder;
				default:
					DebugPlayful.LogError($"DLC '{packageId}' not supported yet", this);
					return null;
			}
		}

		/// <summary>
		/// Gets whether the user is entitled to a specific DLC.
		/// <para/>
		/// If we don't receive a valid response from the platform SDKs, user will not be considered as entitled.
		/// </summary>
		public bool IsUserEntitledToDlc(DlcPackageId packageId)
		{
			// A pack the manager never reported stays null, so the user counts as not entitled
			// until the manager's found event arrives.
			IDownloadableContentPackage package = GetDlcPackage(packageId);

			if (package == null)
			{
				return false;
			}

			return package.IsLicensed;
		}

		/// <summary>
		/// Notifies the platform SDK to show a store panel for a given DLC.
		/// <para/>
		/// If user is not logged in, logs an error and does nothing.
		/// </summary>
		public void ShowDlcInStore(DlcPackageId packageId)
		{
			// None has no store page, and without a manager there is nothing to ask.
			if (packageId == DlcPackageId.None || !CheckManagerIsNotNull())
			{
				DebugPlayful.LogError($"Cannot show store for DLC '{packageId}'", this);
				return;
			}

			IUserManager userManager = TypeRegistry.Resolve<IUserManager>();
			if (userManager == null)
			{
				DebugPlayful.LogError($"Cannot show store for DLC '{packageId}', user manager is null", this);
				return;
			}

			IUser primaryUser = userManager.GetPrimaryUser();
			if (primaryUser == null || primaryUser.GetState() != UserState.LoggedIn)
			{
				DebugPlayful.LogError($"Cannot show store for DLC '{packageId}', primary user is null or not logged in", this);
				return;
			}

			// Only reached with a logged-in primary user; the manager receives that user.
			_manager.ShowPlatformProductDetails(primaryUser, packageId);
		}

		private void Awake()
		{
			Instance = this;

			// Handlers are registered in Awake so they exist before Initialize lets the manager
			// raise found events.
			ApplicationEvents.Node.RegisterEventHandler<DownloadableContentPackageFoundEvent>(OnDlcFound);
			ApplicationEvents.Node.RegisterEventHandler<DownloadableContentPackageLicenseChangedEvent>(OnDlcLicenseChanged);

			ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
			ApplicationEvents.Node.RegisterEventHandler<UserSignInCanceled>(OnUserSignInCanceled);
		}

		private void Start()
		{
			// Resolved in Start; Initialize also resolves it if called earlier, so either order
			// leaves a manager set.
			_manager = TypeRegistry.Resolve<IDownloadableContentManager>();
		}
		
		private void OnDestroy()
		{
			// Unregistering here keeps events from reaching a destroyed component after a scene
			// change.
			ApplicationEvents.RemoveEventHandler<DownloadableContentPackageFoundEvent>(OnDlcFound);
			ApplicationEvents.RemoveEventHandler<DownloadableContentPackageLicenseChangedEvent>(OnDlcLicenseChanged);

			ApplicationEvents.RemoveEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
			ApplicationEvents.RemoveEventHandler<UserSignInCanceled>(OnUserSignInCanceled);

			ReleaseDlc();
			Instance = null;
		}

		private void ReleaseDlc()
		{
			if (_manager != null)
			{
				_manager.Dispose();
			}
		}

		/// <summary>
		/// Checks whether the platform DLC Manager wrapper instance is not null.
		/// </summary>
		// This originally was a method used in event handlers. If it's null, we're in a weird situation.
		// We also need it for non-event-handler methods, so sending optional eventObj for logerror's sake.
		private bool CheckManagerIsNotNull(object eventObj = null)
		{
			if (_manager == null)
			{
				if (eventObj == null)
				{
					DebugPlayful.LogError($"DLC Manager reference is null, yet we want to perform an operation with it", this);
				}
				else
				{
					DebugPlayful.LogError($"DLC Manager reference is null, yet we received a DLC event {eventObj}", this);
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// !!! Main refresh method !!!
		/// 
		/// Calls platform-specific refresh methods which trigger
		/// the platform-specific package handlers.
		/// </summary>
		public void RefreshEntitlements()
		{
			if (_manager == null)
			{
				return;
			}

			_manager.RefreshPlatformPackages();
		}

		public void FireEntitlementsChangedNotification()
		{
			if (OnEntitlementsChanged != null)
			{
				OnEntitlementsChanged();
			}
		}

		/// <summary>
		/// Stores the package instance itself, so later license checks read its live state.
		/// </summary>
		private void OnDlcFound(DownloadableContentPackageFoundEvent e)
		{
			if (!CheckManagerIsNotNull(e))
			{
				return;
			}

			switch (e.Package.DlcId)
			{
				case DlcPackageId.Dlc1:
					_dlc01 = e.Package;
					break;
				case DlcPackageId.Dlc2:
					_dlc02 = e.Package;
					break;
				case DlcPackageId.SwitchPreorder:
					_switchPreorder = e.Package;
					break;
				// Unknown ids return without notifying listeners, since no stored package changed.
				default:
					DebugPlayful.LogError($"DLC '{e.Package.DlcId}' not supported yet", this);
					return;
			}
			
			FireEntitlementsChangedNotification();
		}

		private void OnDlcLicenseChanged(DownloadableContentPackageLicenseChangedEvent e)
		{
			if (!CheckManagerIsNotNull(e))
			{
				return;
			}
			
			FireEntitlementsChangedNotification();
		}

		private void OnPrimaryUserStateChanged(PrimaryUserStateChangedEvent e)
		{
			// A sign-in change or a cancelled sign-in can change which packs are licensed, so both
			// re-query the platform.
			RefreshEntitlements();
		}

		private void OnUserSignInCanceled(UserSignInCanceled e)
		{
			RefreshEntitlements();
		}

		/// <summary>
		/// Called by script to start DLC Manager initialization after this script's initialization.
		/// 
		/// We're letting the manager initialize after this script because the manager raises events.
		/// </summary>
		public void Initialize()
		{
			// Covers Initialize being called before Start has resolved the manager; returns
			// quietly if still unavailable.
			if (_manager == null)
			{
				_manager = TypeRegistry.Resolve<IDownloadableContentManager>();

				if (_manager == null)
				{
					return;
				}
			}

			_manager.Initialize();
		}
	}
}
