/*
 * Tween target contract: applies a percentage and reports duration, time scale use and target
 * validity.
 */
namespace TMPro
{
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }
}
