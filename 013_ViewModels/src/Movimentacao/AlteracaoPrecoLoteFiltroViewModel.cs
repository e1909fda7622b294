/*
 * Filter for a batch price change. Besides its scalar choices, it receives brand, category and
 * subcategory ids as comma-separated text and exposes each as a list of ints. The three list
 * properties repeat the same parse, each on its own string.
 */
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class AlteracaoPrecoLoteFiltroViewModel
    {
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public int PrecoID { get; set; }
        public byte Base { get; set; }
        public short Registros { get; set; }
        public byte Tipo { get; set; }
        public string MarcaIDs { get; set; }
        public string CategoriaIDs { get; set; }
        public string SubCategoriaIDs { get; set; }
        public bool PrecoZero { get; set; }

        public List<int> MarcaID
        {
            get
            {
                // A new list is built on every read: the text is split on commas, and each piece
                // that int.TryParse accepts is kept in order, duplicates included; other pieces
                // are dropped. For example, "3, 7,x" gives [3, 7], since surrounding spaces are
                // allowed. Null or empty text gives an empty list.
                List<int> retorno = new List<int>();
                if (!string.IsNullOrEmpty(this.MarcaIDs))
                {
                    var quebra = this.MarcaIDs.Split(',');

                    foreach (var q in quebra)
                    {
                        int id = 0;
                        if (int.TryParse(q, out id))
                        {
                            retorno.Add(id);
                        }
                    }
                }

                return retorno;
            }
        }

        public List<int> CategoriaID
        {
            get
            {
                List<int> retorno = new List<int>();
                if (!string.IsNullOrEmpty(this.CategoriaIDs))
                {
                    var quebra = this.CategoriaIDs.Split(',');

                    foreach (var q in quebra)
                    {
                        int id = 0;
                        if (int.TryParse(q, out id))
                        {
                            retorno.Add(id);
                        }
                    }
                }

                return retorno;
            }
        }

        public List<int> SubCategoriaID
        {
            get
            {
                List<int> retorno = new List<int>();
                if (!string.IsNullOrEmpty(this.SubCategoriaIDs))
                {
                    var quebra = this.SubCategoriaIDs.Split(',');

                    foreach (var q in quebra)
                    {
                        int id = 0;
                        if (int.TryParse(q, out id))
                        {
                            retorno.Add(id);
                        }
                    }
                }

                return retorno;
            }
        }
    }
}
