/*
 * Plain input record with no logic: two dates, ContaID and AdministradoraID, an amount, identifier
 * strings and a byte installment number from 0 to 255.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraContaAdicionarEditar
    {
        public DateTime Emissao { get; set; }

        public DateTime Vencimento { get; set; }

        public long ContaID { get; set; }

        public long AdministradoraID { get; set; }

        public decimal Valor { get; set; }

        public string NSU { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string Bandeira { get; set; }

        public string Natureza { get; set; }

        public byte Parcela { get; set; }
    }
}
