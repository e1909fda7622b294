namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Answer of the geocoding service for one address; lower-case names as in its JSON.
    /// </summary>
    public class GoogleMapsViewModel
    {
        public GoogleMapsGeoLocationViewModel geoLocation { get; set; }
    }

    public class GoogleMapsGeoLocationViewModel
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
