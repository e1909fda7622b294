using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// One purchase request as the search lists it, with the product, unit, sector, the order it
    /// went into and the people's names.
    /// </summary>
    public class SolicitacaoCompraViewModel
    {
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime LimiteEntrega { get; set; }
        public string Codigo { get; set; }
        public string CodigoProduto { get; set; }
        public string Produto { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal Quantidade { get; set; }
        public string Sigla { get; set; }
        public decimal Fator { get; set; }
        public decimal Estoque { get; set; }
        public string Setor { get; set; }
        public byte Situacao { get; set; }
        public string CodigoPedidoCompra { get; set; }
        public string Observacao { get; set; }
        public string Solicitante { get; set; }
        public string SolicitanteApelido { get; set; }
        public string Aprovador { get; set; }
        public string AprovadorApelido { get; set; }
    }
}
