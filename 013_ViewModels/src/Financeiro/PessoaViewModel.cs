using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    /// <summary>
    /// One commissioned person in a commission closing, with the commission of each sale or account that makes up its total.
    /// </summary>
    public class PessoaViewModel
    {
        public PessoaViewModel()
        {
            PessoaItem = new List<PessoaItemViewModel>();
        }

        public string Nome { get; set; }

        public long PessoaID { get; set; }

        public List<PessoaItemViewModel> PessoaItem { get; set; }

        public decimal Total { get; set; }

        public decimal Valor { get; set; }
    }
}
