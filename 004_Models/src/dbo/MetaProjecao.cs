/*
 * Goal/projection definition owned by one Empresa, with a set of MetaProjecaoItem rows. It stores
 * grouping, subgrouping, detail and filter choices as bytes and exposes each as a description
 * taken from its matching enum.
 */
using Enumerador;
using Enumerador.dbo;
using Enumerador.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    [TrackChanges("Meta/Projeção", @"Cadastro/MetaProjecao")]
    public class MetaProjecao
    {
        public MetaProjecao()
        {
            MetaProjecaoItem = new HashSet<MetaProjecaoItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        /// <summary>
        /// Each byte holds a value of the enum named in its SkipTracking attribute. The same
        /// attribute also ties the field to AuditoriaCampoTipo.Alteração.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Alteração, typeof(MetaProjecaoGrupo))]
        public byte Grupo { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Alteração, typeof(MetaProjecaoSubGrupo))]
        public byte SubGrupo { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Alteração, typeof(MetaProjecaoDetalhar))]
        public byte Detalhe { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Alteração, typeof(MetaProjecaoFiltro))]
        public byte Filtro { get; set; }

        public virtual ICollection<MetaProjecaoItem> MetaProjecaoItem { get; set; }

        /// <summary>
        /// Computed on every read by passing the stored byte to GenericEnum for the same enum type,
        /// so changing Grupo changes GrupoNome at once. The other three Nome properties follow the
        /// same pattern.
        /// </summary>
        [NotMapped]
        public string GrupoNome => GenericEnum<MetaProjecaoGrupo>.GetDescription(Grupo);

        [NotMapped]
        public string SubGrupoNome => GenericEnum<MetaProjecaoSubGrupo>.GetDescription(SubGrupo);

        [NotMapped]
        public string DetalheNome => GenericEnum<MetaProjecaoDetalhar>.GetDescription(Detalhe);

        [NotMapped]
        public string FiltroNome => GenericEnum<MetaProjecaoFiltro>.GetDescription(Filtro);
    }
}
