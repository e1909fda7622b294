/*
 * JSON shapes for the FoodyDelivery order request and its creation response. Json.NET writes
 * property names as declared, so their exact spelling is what goes over the wire.
 */
using Newtonsoft.Json;

namespace Integration.Logistica
{
    public class FoodyDeliveryOrderCreateCustomerViewModel
    {
        public string customerPhone { get; set; }
        public string customerName { get; set; }
        public string customerEmail { get; set; }
    }

    /// <summary>
    /// Filled from the participant's address in CreateOrder, where country is always BR.
    /// </summary>
    public class FoodyDeliveryOrderCreatedeliveryPointViewModel
    {
        public string address { get; set; }
        public string street { get; set; }
        public string houseNumber { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string country { get; set; }
        public string complement { get; set; }

        /// <summary>
        /// Serialized as coordinates, so lat and lng are sent when coordinates is filled; left out when unset.
        /// </summary>
        [JsonProperty("coordinates", NullValueHandling = NullValueHandling.Ignore)]
        public FoodyDeliveryOrderCreatedeliveryPointCoordinatesViewModel coordinates { get; set; }
    }

    public class FoodyDeliveryOrderCreatedeliveryPointCoordinatesViewModel
    {
        public decimal lat { get; set; }
        public decimal lng { get; set; }
    }

    /// <summary>
    /// Read from a 200 response. Only uid and courierFee are taken, and other keys in the body are
    /// ignored by Json.NET.
    /// </summary>
    public class FoodyDeliveryOrderCreateResultViewModel
    {
        public string uid { get; set; }
        public decimal courierFee { get; set; }
    }
}
