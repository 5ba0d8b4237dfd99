/*
 * Comparison rules for firing a trigger, covering edge, threshold and two-threshold tests.
 */
namespace Acquisition
{
    public enum TriggerCondition
    {
        Rising,
        Falling,
        GreaterOrEqual,
        GreaterThan,
        LessOrEqual,
        LessThan,
        Equal,
        Different,
        LessThanOneAndGreaterThanTwo,
        GreaterThanOneOrLessThanTwo
    }
}
