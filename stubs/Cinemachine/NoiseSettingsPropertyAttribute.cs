// Stand-in for Cinemachine.NoiseSettingsPropertyAttribute: marks a field as a noise profile for the inspector.
using UnityEngine;

namespace Cinemachine
{
    public sealed class NoiseSettingsPropertyAttribute : PropertyAttribute { }
}
