/*
 * Holds the settings for exporting products to a scale: file type, scale model, price table,
 * export type, category, department and a flag for printing the validity date. The product list
 * starts empty.
 */
using Enumerador.Movimentacao;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
  public class ExportacaoBalancaViewModel
  {
    public ExportacaoBalancaViewModel()
    {
      this.Produtos = new List<ProdutoViewModel>();
    }

    public long TipoArquivo { get; set; }
    public long ModeloBalanca { get; set; }
    public long TabelaPreco { get; set; }
    public long TipoExportacao { get; set; }
    public long Categoria { get; set; }
    public string Departamento { get; set; }
    public bool ImprimeDataValidade { get; set; }
    public List<ProdutoViewModel> Produtos { get; set; }
  }
}
