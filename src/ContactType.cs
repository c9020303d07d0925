/// <summary>
/// What a contact is to a character, by its normal: ground to stand on, a slope to slide down,
/// a wall, or a ceiling.
/// </summary>
public enum ContactType
{
	Ground,
	Slope,
	Wall,
	Ceiling
}
