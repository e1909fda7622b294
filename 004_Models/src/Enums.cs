namespace Models
{
    /// <summary>
    /// Enumerations the business rules read from the models. Where Enumerador holds the same
    /// values under another name, the numbers are the same.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Where an asset stands, as in Enumerador.Patrimonio.BemLocalizacao: Suprimentos is the
        /// asset handed to a collaborator.
        /// </summary>
        public enum ItemMovimentoLocalizacao : byte
        {
            Ambiente = 0,
            Cliente = 1,
            Suprimentos = 2,
        }

        /// <summary>
        /// FormaPagamento.Tipo, as in Enumerador.Financeiro.FormaPagamentoTipo.
        /// </summary>
        public enum FormasPagamentoTipo : byte
        {
            Dinheiro = 0,
        }

        /// <summary>
        /// Integracao.Tipo of the marketplace integrations; the numbers follow those of
        /// Enumerador.Configuracao.IntegracaoTipo (0 to 3).
        /// </summary>
        public enum TipoIntegracao : byte
        {
            MercadoEletronico = 4,
            iFood = 5,
        }

        /// <summary>
        /// Production order model; Venda follows the models of Enumerador.Manufatura.OrdemProducaoModelo
        /// (0 to 4) and is the one that may go without raw materials.
        /// </summary>
        public enum OrdemProducaoModelo : byte
        {
            Venda = 5,
        }
    }
}
