/*
 * Maps a production order template with a name, an active flag, a production type and an optional
 * establishment, entry and exit sectors and area. The template owns items through
 * ModeloOrdemProducaoItem and resources through ModeloOrdemProducaoRecurso. The constructor fills
 * both sets so a new template can take children before saving, and TipoNome turns the stored Tipo
 * byte into text through ProducaoTipo.
 */
using Enumerador;
using Enumerador.Manufatura;
using Enumerador.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [TrackChanges("Modelo de Ordem de Produção", "Manufatura/ModeloOrdemProducao")]
    [Table("Manufatura.ModeloOrdemProducao")]
    public class ModeloOrdemProducao
    {
        public ModeloOrdemProducao()
        {
            this.ModeloOrdemProducaoItem = new HashSet<ModeloOrdemProducaoItem>();
            this.ModeloOrdemProducaoRecurso = new HashSet<ModeloOrdemProducaoRecurso>();
        }

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Boolean)]
        public bool Ativo { get; set; }

        /// <summary>
        /// Stored as a byte; the attribute pairs it with AuditoriaCampoTipo.Enum and ProducaoTipo,
        /// and TipoNome reads it through the same enum.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Enum, typeof(ProducaoTipo))]
        public byte Tipo { get; set; }

        /// <summary>
        /// All four ids are nullable, so a template may leave the establishment, the sectors and
        /// the area unset; only the establishment has a navigation property.
        /// </summary>
        [SkipTracking(false)]
        public long? EstabelecimentoID { get; set; }

        [SkipTracking(false)]
        public long? SetorEntradaID { get; set; }

        [SkipTracking(false)]
        public long? SetorSaidaID { get; set; }

        [SkipTracking(false)]
        public int? ManufaturaAreaID { get; set; }
        
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<ModeloOrdemProducaoItem> ModeloOrdemProducaoItem { get; set; }
        public virtual ICollection<ModeloOrdemProducaoRecurso> ModeloOrdemProducaoRecurso { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToShortDateString(); }
            set { Inclusao = Convert.ToDateTime(value); }
        }
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToShortDateString(); }
            set { Edicao = Convert.ToDateTime(value); }
        }
        [NotMapped]
        public string TipoNome
        {
            // Read-only and recomputed from Tipo on each access, so it follows any change to Tipo
            // immediately.
            get
            {
                return GenericEnum<ProducaoTipo>.GetDescription(Tipo);
            }
        }
    }
}
