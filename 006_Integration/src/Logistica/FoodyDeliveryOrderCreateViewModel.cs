namespace Integration.Logistica
{
    /// <summary>
    /// Body of the Foody Delivery order creation; property names are the JSON field names.
    /// </summary>
    public class FoodyDeliveryOrderCreateViewModel
    {
        public string id { get; set; }
        public string status { get; set; }
        public string date { get; set; }
        public FoodyDeliveryOrderCreateCustomerViewModel customer { get; set; }
        public FoodyDeliveryOrderCreatedeliveryPointViewModel deliveryPoint { get; set; }
        public decimal deliveryFee { get; set; }
        public decimal orderTotal { get; set; }
        public string paymentMethod { get; set; }
        public string notes { get; set; }
        public string orderDetails { get; set; }
    }
}
