/*
 * Company entity that several entities here point to by EmpresaID, mapped explicitly to table
 * dbo.Empresa. It owns collections of Estabelecimento and EmpresaSocio rows and carries flags for
 * multi-company use, monitoring and indexed lookup. Unlike Cargo's, its formatted timestamps are
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    [Table("dbo.Empresa")]
    public class Empresa
    {
        /// <summary>
        /// Starts both navigation collections empty, so children can be added to a new Empresa
        /// without first checking for null.
        /// </summary>
        public Empresa()
        {
            Estabelecimento = new HashSet<Estabelecimento>();
            EmpresaSocio = new HashSet<EmpresaSocio>();
        }

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public bool Ativo { get; set; }
        [Display(Description = "Empresa - Código")]
        public string Codigo { get; set; }
        /// <summary>
        /// Nome is required and limited to 80 characters; RazaoSocial shares the 80 limit but may
        /// be left null.
        /// </summary>
        [Required]
        [Display(Description = "Empresa - Nome")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        public string CNPJBase { get; set; }
        [Display(Description = "Empresa - Razão Social")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string RazaoSocial { get; set; }
        public string Logo { get; set; }
        public bool MultiEmpresa { get; set; }
        public bool Monitoramento { get; set; }
        public bool ConsultaIndexada { get; set; }

        public virtual ICollection<Estabelecimento> Estabelecimento { get; set; }
        public virtual ICollection<EmpresaSocio> EmpresaSocio { get; set; }

        [NotMapped]
        public string InclusaoFormatado => Inclusao.ToString("dd/MM/yyyy HH:mm:ss");

        [NotMapped]
        public string EdicaoFormatado => Edicao.ToString("dd/MM/yyyy HH:mm:ss");
    }
}
