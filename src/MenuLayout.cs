/// <summary>
/// A menu page that a MenuStack switches between; its owner is told when the page is entered.
/// </summary>
public class MenuLayout
{
    public interface IOwner
    {
        void OnEnter();
    }

    private readonly IOwner _owner;

    public MenuLayout(IOwner owner)
    {
        _owner = owner;
    }

    public IOwner GetOwner()
    {
        return _owner;
    }
}
