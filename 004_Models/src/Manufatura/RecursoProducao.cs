/*
 * Maps a named production resource of a company: an active flag, a type byte read through
 * RecursoProducaoTipo, a unit cost, a unit name, an optional establishment and notes. Its rows are
 * what ModeloOrdemProducaoRecurso and OrdemProducaoRecurso point to by RecursoProducaoID.
 */
using Enumerador.Manufatura;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [TrackChanges("Recurso de Produção", "Manufatura/RecursoProducao")]
    [Table("Manufatura.RecursoProducao")]
    public class RecursoProducao
    {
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

        [SkipTracking(AuditoriaCampoTipo.Enum, typeof(RecursoProducaoTipo))]
        public byte Tipo { get; set; }

        /// <summary>
        /// Display supplies label text used in place of the property name wherever that attribute
        /// is read.
        /// </summary>
        [Display(Description = "Custo")]
        [SkipTracking(AuditoriaCampoTipo.Double)]
        public decimal Custo { get; set; }

        [SkipTracking(false)]
        public long? EstabelecimentoID { get; set; }

        /// <summary>
        /// Unlike Observacao, the unit name is required and limited to 80 characters, and Display
        /// gives it both a Name and a Description.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Unidade Medida - Nome", Name = "Unidade Medida - Nome")]
        public string UnidadeNome { get; set; }

        [Display(Description = "Observação")]
        public string Observacao { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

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
    }
}
