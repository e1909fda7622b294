/*
 * Maps a three-level hierarchy of Financeiro tables. A DREModelo owns DREModeloAgrupador rows
 * through its collection, and each grouper owns DREModeloAgrupadorItem rows. Each child points
 * back to its parent by the parent's ID (DREModeloID, DREModeloAgrupadorID). Both parent
 * constructors start their collections as empty HashSets, so a new instance can take children
 * before it is saved. Only DREModelo carries TrackChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;
using Models.dbo;

namespace Models.Financeiro
{ 
    [TrackChanges("Modelo de DRE", "/Financeiro/DREModelo")]
    [Table("Financeiro.DREModelo")]
    public class DREModelo
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// Only the top level stores EmpresaID, so groupers and items reach the company through
        /// their parent model.
        /// </summary>
        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Igualitario)]
        public DateTime Inicio { get; set; }
        [Display(Name = "Conclusão", Description = "Conclusão")]
        [SkipTracking(AuditoriaCampoTipo.Igualitario)]
        public DateTime? Conclusao { get; set; }

        public DREModelo()
        {
            DREModeloAgrupador = new HashSet<DREModeloAgrupador>();
        }

        public virtual ICollection<DREModeloAgrupador> DREModeloAgrupador { get; set; }
    }

    [Table("Financeiro.DREModeloAgrupador")]
    public class DREModeloAgrupador
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public long DREModeloID { get; set; }

        /// <summary>
        /// Tipo and Ordem are bytes, so each allows 0 to 255; Tipo should be a ModeloDRETipo value
        /// for TipoNome to describe it.
        /// </summary>
        public byte Tipo { get; set; }
        public byte Ordem { get; set; }

        public long? PlanoContaID { get; set; }

        public bool? CMV { get; set; }

        public virtual PlanoConta PlanoConta { get; set; }

        public DREModeloAgrupador()
        {
            DREModeloAgrupadorItem = new HashSet<DREModeloAgrupadorItem>();
        }

        public virtual ICollection<DREModeloAgrupadorItem> DREModeloAgrupadorItem { get; set; }

        [NotMapped]
        public string TipoNome
        {
            // Computed from Tipo on every read and never stored, because NotMapped keeps it out of
            // the table.
            get { return Enumerador.GenericEnum<Enumerador.Financeiro.ModeloDRETipo>.GetDescription(Tipo); }
        }
    }

    [Table("Financeiro.DREModeloAgrupadorItem")]
    public class DREModeloAgrupadorItem
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long DREModeloAgrupadorID { get; set; }

        public byte Operacao { get; set; }
        public byte Tipo { get; set; }
        public byte Ordem { get; set; }

        /// <summary>
        /// Optional Guid with no navigation property declared for it, so anything it refers to must
        /// be looked up by GUID by the caller.
        /// </summary>
        public Guid? DREModeloAgrupadorAgrupadorGUID { get; set; }

        public byte ResumoTipo { get; set; }

        public long? PlanoContaID { get; set; }

        public bool? CMV { get; set; }
    }
}
