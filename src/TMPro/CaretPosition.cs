/*
 * Caret side with fixed values: None is zero, Left is one, Right is two.
 */
namespace TMPro
{
    public enum CaretPosition { None = 0, Left = 1, Right = 2 }
}
