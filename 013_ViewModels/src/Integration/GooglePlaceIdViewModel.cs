/*
 * Mirrors a place-details result. A wrapper holds one result, and that result holds a list of
 * address components, address strings, a geometry with a location, and name, url and vicinity
 * strings. Only the address component list is created by a constructor; result, geometry and
 * location stay null until assigned.
 */
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class GooglePlaceIdViewModel
    {
        public GooglePlaceIdResult result { get; set; }
    }

    #region Subclasses

    public class GooglePlaceIdResult
    {
        public GooglePlaceIdResult()
        {
            address_components = new List<GooglePlaceIdResultAdressComponents>();
        }

        public List<GooglePlaceIdResultAdressComponents> address_components { get; set; }
        public string adr_address { get; set; }
        public string formatted_address { get; set; }
        public GooglePlaceIdResultGeometry geometry { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string vicinity { get; set; }
    }

    public class GooglePlaceIdResultAdressComponents
    {
        public string long_name { get; set; }
        public string short_name { get; set; }
        public string[] types { get; set; }
    }

    public class GooglePlaceIdResultGeometry
    {
        public GooglePlaceIdResultGeometryLocation location { get; set; }
    }

    public class GooglePlaceIdResultGeometryLocation
    {
        /// <summary>
        /// lat and lng are kept as strings, so any numeric use needs an explicit parse with a
        /// suitable culture.
        /// </summary>
        public string lat { get; set; }
        public string lng { get; set; }
    }

    #endregion Subclasses
}
