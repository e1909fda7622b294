/*
 * Plain pair of double coordinates, lat and lng, with no attributes.
 */
namespace Models.Movimentacao
{
    public class Localizacao
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
