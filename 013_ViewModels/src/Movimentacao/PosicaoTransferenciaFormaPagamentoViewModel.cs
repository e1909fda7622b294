using ViewModels.Financeiro;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// A transfer (sangria/suprimento) of the register by payment method; SalvarSaldo sums
    /// FormaPagamento.Valor.
    /// </summary>
    public class PosicaoTransferenciaFormaPagamentoViewModel
    {
        public FormaPagamentoViewModel FormaPagamento { get; set; }
    }
}
