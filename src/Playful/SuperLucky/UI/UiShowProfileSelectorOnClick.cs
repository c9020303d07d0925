/*
 * Button that, once its user manager resolves in Start, raises the static IsDoingManualUserSelect
 * flag and requests a user login on click.
 */
using I2.Loc;
using Playful.SuperLucky.UserManagement;
using TMPro;
using DebugPlayful = Playful.Unity.Debug.DebugPlayful;
using TypeRegistry = Playful.Unity.Config.TypeRegistry;
namespace Playful.SuperLucky.Ui
{
	public class UiShowProfileSelectorOnClick : UIButton
	{
		public static bool IsDoingManualUserSelect = false;
		
		private IUserManager _userManager = null;

		protected override void OnClick()
		{
			base.OnClick();
			// Clicks before Start has resolved the manager do nothing.
			if (_userManager != null)
			{
				IsDoingManualUserSelect = true;
				_userManager.RequestUserLogin();
			}
		}

		protected override void Start()
		{
			base.Start();
			_userManager = TypeRegistry.Resolve<IUserManager>();
		}
	}
}
