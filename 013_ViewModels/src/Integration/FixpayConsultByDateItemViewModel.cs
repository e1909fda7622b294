/*
 * Mirrors one Fixpay consult-by-date item. Its property names are snake_case and must stay so if
 * the object is bound by name. data_liquidacao and horario are nullable, so an absent value reads
 * as null rather than a default date.
 */
using System;

namespace ViewModels.Integration
{
    public class FixpayConsultByDateItemViewModel
    {
        public string status { get; set; }
        public string captura { get; set; }
        public int estabelecimento_id { get; set; }
        public string txid { get; set; }
        public string loc_id { get; set; }
        public string descricao { get; set; }
        public string pix_copia_e_cola { get; set; }
        public decimal valor { get; set; }
        public decimal valor_liquido { get; set; }
        public DateTime created_at { get; set; }
        public DateTime? data_liquidacao { get; set; }
        public DateTime? horario { get; set; }
        public string usuario { get; set; }
        public int usuario_id { get; set; }
    }
}
