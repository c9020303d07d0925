namespace Playful.SuperLucky.Interactions
{
    /// <summary>
    /// Named health values that a HealthStateChangeEvent's states are compared against.
    /// </summary>
    public static class HealthState
    {
        public const int Dead = 0;
    }
}
