/*
 * Returns an outcome with a success flag, an error message, a nullable error code, and the
 * SolicitarEmail and BonificacaoRealizada flags.
 */
namespace ViewModels.Movimentacao
{
    public class NivelCashbackRetornoViewModel
    {
        public bool SolicitarEmail { get; set; }
        public bool BonificacaoRealizada { get; set; }

        public bool Sucesso { get; set; }

        public string MsgErro { get; set; }

        public int? CodErro { get; set; }
    }
}
