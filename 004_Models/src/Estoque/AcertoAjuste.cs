/*
 * Entity mapped to table Estoque.AcertoAjuste. It is a header that links an establishment, a
 * motive, a sector and optionally a person, and it owns a set of AcertoAjusteItem rows. Natureza
 * and Situacao are stored as small numbers and turned into display text through GenericEnum
 * lookups over MovimentoNatureza and AcertoAjusteSituacao. The NotMapped properties live only in
 * memory and are never written to the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Estoque;
using Enumerador.Financeiro;
using Enumerador.Movimentacao;
using Enumerador.Seguranca;

namespace Models.Estoque
{
    [TrackChanges("Acerto/Ajuste de Estoque", "Estoque/AcertoAjuste")]
    [Table("Estoque.AcertoAjuste")]
    public class AcertoAjuste
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        [SkipTracking()]
        [Required()]
        [Display(Name = "Estabelecimento")]
        public long EstabelecimentoID { get; set; }

        [SkipTracking()]
        [Required()]
        [Display(Name = "Motivo")]
        public long AcertoAjusteMotivoID { get; set; }

        [SkipTracking()]
        [Required()]
        [Display(Name = "Setor")]
        public long SetorID { get; set; }

        [Display(Description = "Emissão")]
        [SkipTracking(AuditoriaCampoTipo.Inclusao)]
        public DateTime Emissao { get; set; }

        /// <summary>
        /// Kept as a short rather than the enum type; NaturezaNome reads it back through
        /// MovimentoNatureza, the same enum the SkipTracking attribute names.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.EdicaoRelatorio, typeof(MovimentoNatureza))]
        public short Natureza { get; set; }

        [Display(Description = "Observação")]
        public string Observacao { get; set; }

        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.EdicaoRelatorio, typeof(AcertoAjusteSituacao))]
        public byte Situacao { get; set; }

        [Display(Description = "Código")]
        public string Codigo { get; set; }

        [SkipTracking()]
        public bool Importado { get; set; }

        /// <summary>
        /// Nullable, unlike the three required foreign keys above, so an adjustment can be saved
        /// with no Pessoa and the Pessoa navigation then stays null.
        /// </summary>
        [SkipTracking()]
        public long? PessoaID { get; set; }

        public virtual Setor Setor { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual AcertoAjusteMotivo AcertoAjusteMotivo { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual ICollection<AcertoAjusteItem> AcertoAjusteItem { get; set; }

        public AcertoAjuste()
        {
            // Starts empty rather than null, so code can add items to a freshly built header
            // without a null check.
            AcertoAjusteItem = new HashSet<AcertoAjusteItem>();
        }

        [NotMapped]
        public string NaturezaNome
        {
            get
            {
                // Computed on each read from the stored Natureza with nothing cached, so changing
                // Natureza changes this text at once.
                return GenericEnum<MovimentoNatureza>.GetDescription(Natureza);
            }
        }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<AcertoAjusteSituacao>.GetDescription(Situacao);
            }
        }

        [NotMapped]
        public bool Finalizar { get; set; }

        /// <summary>
        /// EmissaoData and EmissaoHora are separate in-memory strings; nothing in this class joins
        /// them into Emissao, so whatever fills them must set Emissao itself.
        /// </summary>
        [NotMapped]
        public string EmissaoData { get; set; }
        [NotMapped]
        public string EmissaoHora { get; set; }
    }
}
