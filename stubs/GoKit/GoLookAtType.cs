// Stand-in for GoKit's GoLookAtType: where a path tween turns its target to face.
public enum GoLookAtType
{
    None,
    NextPathNode
}
