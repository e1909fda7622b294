using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// One purchase quotation as the search lists it, with the names of the people involved.
    /// </summary>
    public class CotacaoCompraViewModel
    {
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Validade { get; set; }
        public string Codigo { get; set; }
        public string CodigoResponsavel { get; set; }
        public string Responsavel { get; set; }
        public decimal TotalCustoAtual { get; set; }
        public decimal TotalCustoIdeal { get; set; }
        public byte Tipo { get; set; }
        public byte Situacao { get; set; }
        public string Setor { get; set; }
        public string Solicitante { get; set; }
        public string SolicitanteApelido { get; set; }
        public string Aprovador { get; set; }
        public string AprovadorApelido { get; set; }
    }
}
