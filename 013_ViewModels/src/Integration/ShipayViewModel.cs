/*
 * Shapes data exchanged with Shipay. A static helper maps a byte to a wallet name and holds status
 * strings. Plain classes carry the token pair, the order request with its buyer and items, the
 * order-creation reply and an error reply. The order request's constructor creates its items list
 * empty. The lowercase class and property names, such as buyer and item, are kept as written, so
 * by-name JSON binding sees these exact keys.
 */
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public static class ShipayViewModel
    {
        /// <summary>
        /// The order of the cases does not matter. 0 gives "mercadopago", 1 "ame", 2 "picpay", 3
        /// "pagseguro" and 4 "cielo". Any other byte, for example 5 or 255, falls through to "pix".
        /// </summary>
        public static string GetWallet(byte wallet)
        {
            switch (wallet)
            {
                case 0:
                    return "mercadopago";
                case 2:
                    return "picpay";
                case 1:
                    return "ame";
                case 3:
                    return "pagseguro";
                case 4:
                    return "cielo";
                default:
                    return "pix";
            }
        }

        public const string PENDING = "pending";
        public const string APPROVED = "approved";
        public const string REFUNDED = "refunded";
        public const string REFUND_PENDING = "refund_pending";
        /// <summary>
        /// The value is spelled "cancelled" with two l's while the constant name has one, so
        /// compare against CANCELED rather than a retyped string.
        /// </summary>
        public const string CANCELED = "cancelled";
    }

    public class ShipayTokenViewModel
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }

    public class ShipayCriarPedidoRetornoViewModel
    {
        public string deep_link { get; set; }
        public string order_id { get; set; }
        public string pix_dict_key { get; set; }
        public string pix_psp { get; set; }
        public string qr_code { get; set; }
        public string qr_code_text { get; set; }
        public string status { get; set; }
        public string wallet { get; set; }
        public string json { get; set; }
    }

    public class ShipayCriarPedidoViewModel
    {
        public ShipayCriarPedidoViewModel()
        {
            this.items = new List<item>();
        }
        /// <summary>
        /// Not set by the constructor, so it stays null until a buyer is assigned.
        /// </summary>
        public buyer buyer { get; set; }
        public List<item> items { get; set; }
        public string order_ref { get; set; }
        public string external_id { get; set; }
        public string order_id { get; set; }
        /// <summary>
        /// Total is a decimal here, while created_at, payment_date and updated_at are plain strings
        /// with no date parsing.
        /// </summary>
        public decimal total { get; set; }
        public string wallet { get; set; }
        public string created_at { get; set; }
        public string json { get; set; }
        public string status { get; set; }
        public decimal paid_amount { get; set; }
        public string payment_date { get; set; }
        public string updated_at { get; set; }
        public string pix_psp { get; set; }
    }

    public class buyer
    {
        public string cpf { get; set; }
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string phone { get; set; }
    }

    public class item
    {
        public string ean { get; set; }
        public string item_title { get; set; }
        public decimal quantity { get; set; }
        public string sku { get; set; }
        public decimal unit_price { get; set; }
    }

    public class ShipayErrorRetorno
    {
        public int code { get; set; }
        public string message { get; set; }
    }
}
