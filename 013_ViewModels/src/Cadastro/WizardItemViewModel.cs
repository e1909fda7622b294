using System;

namespace ViewModels.Cadastro
{
    /// <summary>
    /// A default register offered by the first-use wizard (payment form, chart of accounts line,
    /// sector, price table, …); only the ones marked Selecionado are created.
    /// </summary>
    public class WizardItemViewModel
    {
        public bool Selecionado { get; set; }
        public long ID { get; set; }
        public Guid Guid { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Sigla { get; set; }
        public byte Tipo { get; set; }
        public byte Natureza { get; set; }
        public bool Analitica { get; set; }
        public bool Venda { get; set; }
        public byte CartaoTipo { get; set; }
        public long PlanoContaOrigemID { get; set; }
    }
}
