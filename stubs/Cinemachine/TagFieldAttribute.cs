// Stand-in for Cinemachine.TagFieldAttribute: shows a string field as a tag picker in the inspector.
using UnityEngine;

namespace Cinemachine
{
    public sealed class TagFieldAttribute : PropertyAttribute { }
}
