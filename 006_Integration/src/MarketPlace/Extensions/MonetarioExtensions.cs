using Infra.Resource;

namespace Integration.MarketPlace.Extensions
{
    public static class MonetarioExtensions
    {
        /// <summary>
        /// Rounds any fractional part up, as Infra.Resource.Monetario.ToIntRoundUp does.
        /// </summary>
        public static int ToIntRoundUp(this decimal value)
        {
            return Monetario.ToIntRoundUp(value);
        }
    }
}
