/*
 * Partner row linking one Pessoa to one Empresa with an ownership percentage, plus unmapped name
 * and GUID fields that carry display and lookup values alongside the keys.
 */
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    [Table("dbo.EmpresaSocio")]
    public class EmpresaSocio
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required]
        public long PessoaID { get; set; }
        [NotMapped]
        [Display(Description = "Sócios - Colaborador")]
        public string PessoaNome { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Tagged with SkipTracking for AuditoriaCampoTipo.Exclusão; it is the only property here
        /// with that tag.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Exclusão)]
        [Display(Description = "Sócios - Percentual")]
        public decimal Percentual { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        /// <summary>
        /// Assigning this property does nothing, so Inclusao keeps its value; EdicaoFormatado
        /// behaves the same way for Edicao.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get => Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); set { } }

        [NotMapped]
        public string EdicaoFormatado { get => Edicao.ToString("dd/MM/yyyy HH:mm:ss"); set { } }

        [NotMapped]
        public string PessoaGUID { get; set; }
    }
}
