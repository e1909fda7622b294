namespace ViewModels.Financeiro
{
    /// <summary>
    /// One chart-of-accounts line of the flat listing, its name indented by the depth of its code.
    /// </summary>
    public class PlanoContaViewModel
    {
        public long ID { get; set; }

        public string Codigo { get; set; }

        public string Nome { get; set; }

        public bool Analitica { get; set; }

        public long? PlanoContaOrigemID { get; set; }
    }
}
