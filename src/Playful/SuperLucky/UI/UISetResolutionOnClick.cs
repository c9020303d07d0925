/*
 * Button that, when clicked, stores its assigned resolution in the global graphics settings,
 * applies and saves them, then reapplies camera graphics settings if a camera manager exists.
 */
using I2.Loc;
using Playful.SuperLucky.Camera;
using Playful.Unity.Utility;
using TMPro;
namespace Playful.SuperLucky.Ui
{
	public class UISetResolutionOnClick : UIButton
	{
		[UnityEngine.HideInInspector]
		public GraphicsSettings.SResolution SResolution;

		protected override void OnClick()
		{
			base.OnClick();

			GraphicsSettings.Instance.Resolution = SResolution;

			GraphicsSettings.Instance.ApplyAllSettings(true);
			GraphicsSettings.Instance.Save();

			if (CameraManager.Instance != null)
			{
				CameraManager.Instance.ApplyCameraGraphicsSettings();
			}
		}
	}
}
