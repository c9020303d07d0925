/*
 * Formats that sprite assets can be imported from: none or TexturePacker.
 */
namespace TMPro.SpriteAssetUtilities
{
	public enum SpriteAssetImportFormats { None, TexturePacker };
}
