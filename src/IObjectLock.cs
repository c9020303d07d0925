/// <summary>
/// Something that can hold an object locked, for example while a tween on it runs.
/// </summary>
public interface IObjectLock
{
	bool IsLocked { get; }
}
