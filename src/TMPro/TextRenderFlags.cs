/*
 * Render sets all of the low eight bits with 0xFF, and DontRender is zero.
 */
namespace TMPro
{
	public enum TextRenderFlags
	{
		DontRender = 0x0,
		Render = 0xFF
	}
}
