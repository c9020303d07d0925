/// <summary>
/// What a PointOfInterest is, so lookers can choose and react.
/// </summary>
public enum PointOfInterestType
{
	Default,
	Player,
	NPC,
	Enemy,
	Boss,
	Shiny,
	Camera,
	UICamera
}
