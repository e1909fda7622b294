/*
 * Result holder with an ID and a list of items that each carry only an ID. The constructor creates
 * the list empty, so a result with no items still has a usable Itens.
 */
using System.Collections.Generic;

namespace ViewModels.Gerencia
{
    public class ResultadoAtualizaBaseDadosViewModel
    {
        public ResultadoAtualizaBaseDadosViewModel()
        {
            this.Itens = new List<ResultadoAtualizaBaseDadosItemViewModel>();
        }

        public long ID { get; set; }
        public List<ResultadoAtualizaBaseDadosItemViewModel> Itens { get; set; }
    }

    public class ResultadoAtualizaBaseDadosItemViewModel
    {
        public long ID { get; set; }
    }
}
