namespace ViewModels.Financeiro
{
    /// <summary>
    /// One sale or account in a person's commission closing: its base, the commission and a description.
    /// </summary>
    public class PessoaItemViewModel
    {
        public long? ContaID { get; set; }

        public string Mensagem { get; set; }

        public long? MovimentoID { get; set; }

        public decimal Total { get; set; }

        public decimal Valor { get; set; }
    }
}
