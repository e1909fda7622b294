/*
 * Carries one row of a service order listing: movement header fields, one item's code, name, type,
 * quantity and values, and the seller and sector, with computed strings that format amounts and
 * dates and translate byte codes. DataAnnotations attributes supply display labels and a length
 * limit, and the formatted properties read the stored fields on every access.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Enumerador;
using Enumerador.Movimentacao;

namespace ViewModels.Movimentacao
{
    public class OrdemServicoFiltroViewModel
    {
        public long ID { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public DateTime? EntradaSaida { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public Int16 Natureza { get; set; }
        public byte Situacao { get; set; }
        public int? OperacaoID { get; set; }
        public int? PrecoID { get; set; }
        public long? VendedorID { get; set; }
        public long MovimentoItemID { get; set; }
        public long ItemID { get; set; }
        public DateTime? PrevisaoEntrega { get; set; }

        /// <summary>
        /// PessoaID and PessoaNome share the display name Participante, so both show under the same
        /// label.
        /// </summary>
        [Display(Name = "Participante")]
        public long PessoaID { get; set; }

        /// <summary>
        /// StringLength(80) limits PessoaNome to 80 characters, but this is enforced only where
        /// DataAnnotations validation runs.
        /// </summary>
        [StringLength(80), Display(Name = "Participante")]
        public string PessoaNome { get; set; }

        public string Codigo { get; set; }
        public string PrioridadeNome { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }

        [Display(Description = "Nome")]
        public string VendedorNome { get; set; }

        public string VendedorCodigo { get; set; }

        [Display(Description = "Nome")]
        public string ItemNome { get; set; }

        public string ItemCodigo { get; set; }

        /// <summary>
        /// ItemTipo is a byte code that TipoNome translates through the ItemTipo enum.
        /// </summary>
        [Display(Description = "Tipo")]
        public byte ItemTipo { get; set; }

        public long? SetorID { get; set; }
        public string SetorNome { get; set; }
        public decimal MovimentoItemQde { get; set; }
        public decimal ItemValor { get; set; }
        public decimal ItemValorTotal { get; set; }

        [Display(Description = "Código", Name = "Código")]
        public string CodigoVendedor { get; set; }

        /// <summary>
        /// SituacaoNome and SituacaoVendaNome read the same Situacao byte through different enums,
        /// MovimentoSituacao and VendaSituacao, so each label depends on its own enum's description
        /// for that code.
        /// </summary>
        public string SituacaoNome => GenericEnum<MovimentoSituacao>.GetDescription((int)Situacao);
        public string SituacaoVendaNome => GenericEnum<VendaSituacao>.GetDescription((int)Situacao);
        public string ItemValorTotalFormatado => ItemValorTotal.ToString("N");
        public string ItemValorFormatado => ItemValor.ToString("N");
        /// <summary>
        /// Null code or name becomes empty in the concatenation, leaving for example " - " plus the
        /// name.
        /// </summary>
        public string ItemCodigoNome => ItemCodigo + " - " + ItemNome;
        public string TipoNome => GenericEnum<ItemTipo>.GetDescription((int)ItemTipo);
        public string TotalFormatado => Total.ToString("N");
        public string AcrescimoFormatado => Acrescimo.ToString("N");
        public string DescontoFormatado => Desconto.ToString("N");
        public string SubTotalFormatado => SubTotal.ToString("N");

        /// <summary>
        /// The setter discards any assigned value, so a binder or serializer can write this
        /// property without error while the text always comes from Emissao.
        /// </summary>
        public string EmissaoFormatado
        {
            get { return Emissao.ToString("dd/MM/yyyy HH:mm"); }
            set { }
        }
    }
}
