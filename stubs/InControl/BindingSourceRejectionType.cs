// Stand-in for InControl.BindingSourceRejectionType: why a binding found while listening was refused.
namespace InControl
{
    public enum BindingSourceRejectionType
    {
        None,
        DuplicateBindingOnAction
    }
}
