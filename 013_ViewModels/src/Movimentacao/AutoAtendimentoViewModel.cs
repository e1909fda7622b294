/*
 * Carries a self-service ordering flow in two directions: a menu of categories and products, where
 * each product lists assembly groups (Montagens) with selectable items, and an order (Pedido)
 * whose items carry their chosen assemblies and sub-items. Every constructor here creates its
 * lists empty, so a new object can be filled with Add without null checks, although the public
 * setters can still replace a list with null. Price and quantity text comes from getters that
 * format the stored decimal with "N" on each read, so it always matches the current value.
 * SubTitulo turns a group's selection limits into the prompt shown to the customer.
 */
using Enumerador.Fiscal;
using Enumerador.Movimentacao;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Movimentacao
{
  public class AutoAtendimentoViewModel
  {
    /// <summary>
    /// Both lists start empty so a menu with no categories or products is still valid to iterate.
    /// </summary>
    public AutoAtendimentoViewModel()
    {
      this.Categorias = new List<AutoAtendimentoCategoriaViewModel>();
      this.Produtos = new List<AutoAtendimentoProdutoViewModel>();
    }

    public string Nome { get; set; }
    public int PrecoID { get; set; }
    /// <summary>
    /// Each payment option is a bool flag plus an int ID set separately; nothing in this class
    /// checks that an ID is filled when its flag is true.
    /// </summary>
    public bool FormaPagamentoDinheiro { get; set; }
    public int FormaPagamentoDinheiroID { get; set; }
    public bool FormaPagamentoCartaoCredito { get; set; }
    public int FormaPagamentoCartaoCreditoID { get; set; }
    public bool FormaPagamentoCartaoDebito { get; set; }
    public int FormaPagamentoCartaoDebitoID { get; set; }
    public bool FormaPagamentoTicketPicPay { get; set; }
    public int FormaPagamentoTicketPicPayID { get; set; }
    public bool FormaPagamentoPIX { get; set; }
    public int FormaPagamentoPIXID { get; set; }
    public List<AutoAtendimentoCategoriaViewModel> Categorias { get; set; }
    public List<AutoAtendimentoProdutoViewModel> Produtos { get; set; }

  }

  public class AutoAtendimentoCategoriaViewModel
  {
    public long ID { get; set; }
    public Guid GUID { get; set; }
    public string Imagem { get; set; }
    public string Nome { get; set; }
  }

  public class AutoAtendimentoProdutoViewModel
  {
    public AutoAtendimentoProdutoViewModel()
    {
      this.Montagens = new List<AutoAtendimentoProdutoMontagemViewModel>();
    }

    public long ID { get; set; }
    public Guid GUID { get; set; }
    public string Imagem { get; set; }
    public byte ProdutoTipo { get; set; }
    /// <summary>
    /// Computed on every read with the current culture's separators and default decimal digits,
    /// e.g. Preco 1234.5 gives "1,234.50" under an en-US culture.
    /// </summary>
    public string PrecoFormatado
    {
      get
      {
        return this.Preco.ToString("N");
      }
    }
    public string Nome { get; set; }
    public string Descricao { get; set; }
    public long CategoriaID { get; set; }
    public string Categoria { get; set; }
    public string CategoriaImagem { get; set; }
    public Guid CategoriaGUID { get; set; }
    public decimal Preco { get; set; }
    public bool APartirDe { get; set; }
    public byte MiSequencia { get; set; }
    public Int16 MisSequencia { get; set; }
    public List<AutoAtendimentoProdutoMontagemViewModel> Montagens { get; set; }

  }

  public class AutoAtendimentoProdutoMontagemViewModel
  {
    public AutoAtendimentoProdutoMontagemViewModel()
    {
      this.Itens = new List<AutoAtendimentoProdutoMontagemItemViewModel>();
    }

    public long ID { get; set; }
    public Guid GUID { get; set; }
    public string Nome { get; set; }
    public byte Tipo { get; set; }
    public bool Obrigatorio { get; set; }
    public Int16 QtdeMinima { get; set; }
    public Int16 QtdeMaxima { get; set; }
    public bool Fracionar { get; set; }
    public byte QtdePartes { get; set; }
    public List<AutoAtendimentoProdutoMontagemItemViewModel> Itens { get; set; }
    /// <summary>
    /// The first matching rule wins, so Fracionar overrides every quantity limit; e.g. Obrigatorio
    /// with QtdeMaxima 1 gives the mandatory single-choice text, while QtdeMinima 0 and QtdeMaxima
    /// 3 falls through to "Escolha entre 0 e 3 opções".
    /// </summary>
    public string SubTitulo
    {
      get
      {
        // QtdeMinima is never read in this branch, so only QtdePartes shapes the fractional
        // prompt.
        if (this.Fracionar)
          return string.Format("Escolha entre um a {0} partes.", this.QtdePartes);
        else if (Obrigatorio && QtdeMaxima == 1)
          return "Escolha uma opção (obrigatório)";
        else if (QtdeMaxima == 1)
          return "Escolha uma opção";
        else if (QtdeMinima == 0 && QtdeMaxima == 0)
          return "Deseja adiconar a seu pedido ? (opcional)";
        else return string.Format("Escolha entre {0} e {1} opções", this.QtdeMinima, this.QtdeMaxima);
      }
    }
  }

  public class AutoAtendimentoProdutoMontagemItemViewModel
  {
    public long ID { get; set; }
    public Guid GUID { get; set; }
    public Guid ItemGUID { get; set; }
    public long ProdutoID { get; set; }
    public Guid ProdutoGUID { get; set; }
    public string NomeExibir { get; set; }
    public decimal Preco { get; set; }
    public string PrecoFormatado
    {
      get
      {
        return this.Preco.ToString("N");
      }
    }
    public int Quantidade { get; set; }
  }

  /// <summary>
  /// Order sent from the self-service screen; Total, SubTotal and Troco are stored values and none
  /// of them is derived from Itens here.
  /// </summary>
  public class AutoAtendimentoPedidoViewModel
  {
    public AutoAtendimentoPedidoViewModel()
    {
      this.Itens = new List<AutoAtendimentoPedidoItemViewModel>();
    }

    public long ID { get; set; }
    public Guid GUID { get; set; }
    public Guid TEF { get; set; }
    public string TEFNSU { get; set; }
    public int EmpresaID { get; set; }
    public long EstabelecimentoID { get; set; }
    public int PrecoID { get; set; }
    public long CaixaID { get; set; }
    public int DispositivoID { get; set; }
    public bool ComerAqui { get; set; }
    public string ClienteNome { get; set; }
    public string ClienteCPFCNPJ { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Total { get; set; }
    public decimal Troco { get; set; }
    public string Observacao { get; set; }
    public bool Dinheiro { get; set; }
    public int DinheiroID { get; set; }
    public bool CartaoCredito { get; set; }
    public int CartaoCreditoID { get; set; }
    public bool CartaoDebito { get; set; }
    public int CartaoDebitoID { get; set; }
    public bool CarteiraDigital { get; set; }
    public int CarteiraDigitalID { get; set; }
    public bool PIX { get; set; }
    public int CarteiraFormaPagamentoID { get; set; }
    public string UrlAPI { get; set; }
    public string ImpressoraGUID { get; set; }
    public List<AutoAtendimentoPedidoItemViewModel> Itens { get; set; }

  }

  public class AutoAtendimentoPedidoItemViewModel
  {
    public AutoAtendimentoPedidoItemViewModel()
    {
      this.Montagens = new List<AutoAtendimentoPedidoItemMontagemViewModel>();
    }
    public long ID { get; set; }
    public int Sequencia { get; set; }
    public long ItemID { get; set; }
    public decimal Preco { get; set; }
    public decimal Qtde { get; set; }
    public decimal PrecoTotal { get; set; }
    public string ItemNome { get; set; }
    public string Observacao { get; set; }
    public List<AutoAtendimentoPedidoItemMontagemViewModel> Montagens { get; set; }
    /// <summary>
    /// PrecoTotal is stored, not computed as Preco times Qtde, so whoever fills the item must keep
    /// the three values consistent.
    /// </summary>
    public string PrecoFormatado { get { return this.Preco.ToString("N"); } }
    public string QtdeFormatado { get { return this.Qtde.ToString("N"); } }
    public string PrecoTotalFormatado { get { return this.PrecoTotal.ToString("N"); } }

  }

  /// <summary>
  /// Total is set directly and is not summed from Itens, so it can differ from the sub-items unless
  /// the caller keeps them aligned.
  /// </summary>
  public class AutoAtendimentoPedidoItemMontagemViewModel
  {
    public AutoAtendimentoPedidoItemMontagemViewModel()
    {
      this.Itens = new List<AutoAtendimentoPedidoItemMontagemItemViewModel>();
    }
    public string Observacao { get; set; }
    public decimal Total { get; set; }
    public long ItemComplementoID { get; set; }
    public List<AutoAtendimentoPedidoItemMontagemItemViewModel> Itens { get; set; }

  }

  public class AutoAtendimentoPedidoItemMontagemItemViewModel
  {
    public long ID { get; set; }
    public long ItemID { get; set; }
    public decimal Total { get; set; }
    public decimal Qtde { get; set; }
    public string Observacao { get; set; }

  }
}
