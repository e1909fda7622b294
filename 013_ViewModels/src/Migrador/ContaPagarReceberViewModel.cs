/*
 * Holds one payable or receivable entry read for import: document number, dates, participant,
 * account codes, amounts and a Linha string.
 */
using System;

namespace ViewModels.Migrador
{
    public class ContaPagarReceberViewModel
    {
        public string NumeroDocumento { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }
        public string CodigoCNPJParticipante { get; set; }
        public string NomeParticipante { get; set; }
        public string CodigoPlanoConta { get; set; }
        public decimal Valor { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        /// <summary>
        /// Total is stored as given; nothing here derives it from Valor, Desconto and Acrescimo.
        /// </summary>
        public decimal Total { get; set; }
        public string Historico { get; set; }
        public string CodigoCentroResultado { get; set; }
        public string CodigoFormaPagamento { get; set; }
        public string Linha { get; set; }
    }
}
