/*
 * Null tests written as extension calls; o.IsNull() works even when o is null, because an
 * extension call is a static method call.
 */
using Infra.Information;

namespace Infra.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object o)
        {
            return o == null;
        }

        public static bool IsNotNull(this object o)
        {
            return o != null;
        }
    }
}
