/*
 * Purchase request entity for a single item, quantity, factor and measure unit in one sector of an
 * establishment, with a requester and an optional approver. Situacao is kept as a byte, and
 * SituacaoNome turns it into the SolicitacaoCompraSituacao description through GenericEnum.
 * GetQuantidadeUnidadeMedida reads the Item and Medida navigations to build display text of the
 * form "quantity (factor - unit sigla)".
 */
namespace Models.Estoque
{
    using Enumerador;
    using Enumerador.Seguranca;
    using System;

    using System.ComponentModel.DataAnnotations;
    using Models.Movimentacao;
    using Models.dbo;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Movimentacao;
    using Enumerador.Geral;
    using Enumerador.Estoque;

    [TrackChanges("Solicitação de Compra", "Estoque/SolicitacaoCompra")]
    [Table("Estoque.SolicitacaoCompra")]
    public class SolicitacaoCompra
    {
        public SolicitacaoCompra()
        {
            
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking]
        public long EstabelecimentoID { get; set; }
        [SkipTracking]
        public long SetorID { get; set; }
        [Display(Description = "Código")]
        public string Codigo { get; set; }
        [Display(Description = "Emissão")]
        [SkipTracking(AuditoriaCampoTipo.DataHora)]
        public DateTime Emissao { get; set; }
        [Display(Description = "Limite Entrega")]
        [SkipTracking(AuditoriaCampoTipo.DataHora)]
        public DateTime LimiteEntrega { get; set; }
        
        [Display(Description = "Observação")]
        public string Observacao { get; set; }

        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(SolicitacaoCompraSituacao))]
        public byte Situacao { get; set; }

        [Display(Description = "Produto")]
        public long ItemID { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Fator { get; set; }
        public decimal Estoque { get; set; }
        public int MedidaID { get; set; }

        [Display(Description = "Solicitante")]
        public long SolicitanteID { get; set; }

        /// <summary>
        /// Nullable, so a request can be saved with no approver; the Aprovado navigation pairs with
        /// it by naming convention.
        /// </summary>
        [Display(Description = "Aprovado")]
        public long? AprovadoID { get; set; }

        public virtual Setor Setor { get; set; }
        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Pessoa Solicitante { get; set; }
        public virtual Models.dbo.Pessoa Aprovado { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<SolicitacaoCompraSituacao>.GetDescription(Situacao);
            }
        }

        /// <summary>
        /// Formats the quantity and factor together with the unit. An unloaded Item counts as
        /// non-fractional, and an unloaded Medida leaves the sigla empty.
        /// </summary>
        public string GetQuantidadeUnidadeMedida()
        {
            string quantidade = "";
            string fator = "";
            string medida = "";

            // Fractional items keep four decimals with culture group separators: under pt-BR, a
            // Quantidade of 1234.5 and a Fator of 12 become 1.234,5000 and 12,0000.
            if (Item != null && Item.QuantidadeFracionada)
            {
                quantidade = Quantidade.ToString("N4");
                fator = Fator.ToString("N4");
            }
            else
            {
                // Otherwise both values go through Infra.Resource.Monetario.ToIntRoundUp and are
                // shown as whole numbers.
                quantidade = Infra.Resource.Monetario.ToIntRoundUp(this.Quantidade).ToString();
                fator = Infra.Resource.Monetario.ToIntRoundUp(this.Fator).ToString();
            }
               
            
            if (this.Medida != null)
                medida = this.Medida.Sigla;

            // Under pt-BR, a fractional item with Quantidade 2, Fator 12 and sigla CX gives
            // "2,0000 (12,0000 - CX)". With no Medida the parentheses end in " - )".
            return quantidade + " (" + fator + " - " + medida + ")";
        }
    }
}
