/*
 * Builds a fixed catalog of five printer models in the constructor, each with an id, a display
 * name and a distinct byte code from 0 to 4. GetItens hands out that list, and GetSelected maps a
 * stored code back to its id.
 */
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Configuracao
{
    public class ImpressoraModeloViewModel
    {
        List<ImpressoraModeloItemViewModel> Itens { get; set; }
        public ImpressoraModeloViewModel()
        {
            Itens = new List<ImpressoraModeloItemViewModel>();

            Itens.Add(new ImpressoraModeloItemViewModel()
            {
                id = "BEMATECH",
                nome = "BEMATECH",
                codigo = 2
            });
            Itens.Add(new ImpressoraModeloItemViewModel()
            {
                id = "DARUMA",
                nome = "DARUMA",
                codigo = 3
            });
            Itens.Add(new ImpressoraModeloItemViewModel()
            {
                id = "ELGIN",
                nome = "ELGIN",
                codigo = 4
            });
            Itens.Add(new ImpressoraModeloItemViewModel()
            {
                id = "EPSON",
                nome = "EPSON",
                codigo = 1
            });
            Itens.Add(new ImpressoraModeloItemViewModel()
            {
                id = "Text",
                nome = "Text",
                codigo = 0
            });
        }

        /// <summary>
        /// Returns the instance's own list, not a copy, so changes a caller makes to it also affect
        /// later GetSelected calls.
        /// </summary>
        public List<ImpressoraModeloItemViewModel> GetItens()
        {
            return Itens;
        }

        /// <summary>
        /// For example, code 1 gives the fourth entry's id, and an unknown code such as 7 gives an
        /// empty string.
        /// </summary>
        public string GetSelected(byte codigo)
        {
            var i = Itens.FirstOrDefault(x => x.codigo == codigo);

            if (i == null)
                return "";

            return i.id;
        }
    }

    public class ImpressoraModeloItemViewModel
    {
        public string id { get; set; }

        public string nome { get; set; }

        public byte codigo { get; set; }
    }
}
