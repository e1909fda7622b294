/*
 * Names eight time units from Second to Year, smallest first, numbered 0 to 7 by declaration
 * order.
 */
namespace Infra.Resource
{
    public enum DateInterval
    {
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Quarter,
        Year
    }
}
