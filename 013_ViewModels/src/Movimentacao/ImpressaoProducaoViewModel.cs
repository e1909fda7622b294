/*
 * Carries everything a production ticket prints, header fields plus a list of item lines, as
 * settable data with no printing logic.
 */
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// One production ticket: an order's items for one printer and sector, with the order's header.
    /// </summary>
    public class ImpressaoProducaoViewModel
    {
        /// <summary>
        /// Itens starts as an empty list so lines can be added directly; an order with no lines
        /// yields a ticket object with an empty Itens.
        /// </summary>
        public ImpressaoProducaoViewModel()
        {
            Itens = new List<ImpressaoItemProducaoViewModel>();
        }

        public string CodigoMovimento { get; set; }
        public byte Modalidade { get; set; }
        public string Impressora { get; set; }
        public int ImpressoraId { get; set; }
        public string Setor { get; set; }
        public long SetorId { get; set; }
        public byte QuantidadeVias { get; set; }
        public int AmbienteId { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// ExibirCodigoProduto, AtendimentoTipo and ImpressaoTamanho also exist on each item line;
        /// nothing in these classes keeps the two copies in step.
        /// </summary>
        public bool ExibirCodigoProduto { get; set; }
        public byte AtendimentoTipo { get; set; }
        public byte ImpressaoTamanho { get; set; }
        public string MarketPlace { get; set; }
        public string MarketPlaceCodigo { get; set; }
        public string EmissaoFormatado { get; set; }
        public string PrevisaoEntregaFormatado { get; set; }
        public string Participante { get; set; }
        public string ParticipanteEndereco { get; set; }
        public List<ImpressaoItemProducaoViewModel> Itens { get; set; }
    }
}
