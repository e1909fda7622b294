/*
 * Returns an outcome flag with a message, plus a separate CaixaAberto flag.
 */
namespace ViewModels.Movimentacao
{
    public class MovimentoRetorno
    {
        public bool Retorno { get; set; }
        public string Mensagem { get; set; }
        public bool CaixaAberto { get; set; }
    }
}
