/*
 * One adjustment line with its credit date, number, product, a byte type code and separate debit
 * and credit amounts. TipoNome reads the description of Tipo from the MotivoAjusteOuTarifa enum.
 * The other computed properties format the date and the amounts for display.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiroArquivoAjustesViewModel
    {
        public DateTime DataCredito { get; set; }

        public string Numero { get; set; }

        public string ProdutoCodigo { get; set; }

        public string ProdutoNome { get; set; }

        public byte Tipo { get; set; }

        public decimal ValorDebito { get; set; }

        public decimal ValorCredito { get; set; }

        public string TipoNome => GenericEnum<MotivoAjusteOuTarifa>.GetDescription(Tipo);

        public string DataCreditoFormatado => DataCredito.ToShortDateString();

        public string ValorDebitoFormatado => ValorDebito.ToString("N");

        public string ValorCreditoFormatado => ValorCredito.ToString("N");
    }
}
