/*
 * Entity Framework mapping of a POS terminal row in Fiscal.EquipamentoPOS, tying a company, an
 * establishment and an administrator (a Pessoa) to a name, a request key, an establishment code
 * and a serial number. Data annotations mark the required fields and length limits that validation
 * checks. The NotMapped members are not stored. Two of them show Inclusao and Edicao as day-first
 * text and parse that text back, and two hold plain strings beside the numeric keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Summary description for Equipamento POS
/// </summary>
namespace Models.Fiscal
{
    [Table("Fiscal.EquipamentoPOS")]
    public class EquipamentoPOS
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        /// <summary>
        /// EstabelecimentoID is a non-nullable long, so [Required] is always satisfied here; an
        /// unset value arrives as 0 and passes.
        /// </summary>
        [Required()]
        [Display(Description ="Estabelecimento", Name = "Estabelecimento")]
        public long EstabelecimentoID { get; set; }

        [Required()]
        [Display(Description = "Administradora", Name = "Administradora")]
        public long AdministradoraID { get; set; }
                
        [Required()]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        /// <summary>
        /// Because Display sets a Name, an over-long value fails with "Limite do campo Chave
        /// Requisição é 60 caracteres" rather than with the property name.
        /// </summary>
        [Required()]
        [Display(Description = "Chave Requisição", Name = "Chave Requisição")]
        [StringLength(60, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string ChaveRequisicao { get; set; }

        [Required()]
        [Display(Description = "Estabelecimento Código", Name = "Estabelecimento Código")]
        [StringLength(60, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Estabelecimento { get; set; }

        [Required()]
        [Display(Description = "Serial POS", Name = "Serial POS")]
        [StringLength(60, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string SerialPOS { get; set; }

        public bool Principal { get; set; }
        
        public virtual Models.dbo.Pessoa Administradora { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        /// <summary>
        /// Points the EmpresaEstabelecimento navigation at the EstabelecimentoID column explicitly,
        /// since the navigation's own name does not match that key.
        /// </summary>
        [ForeignKey("EstabelecimentoID")]
        public virtual Models.dbo.Estabelecimento EmpresaEstabelecimento { get; set; }

        #region Campos Fora do Padrão do Database

        #region Data
        [NotMapped]
        public string InclusaoFormatado
        {
            // The getter uses a fixed day-first pattern, and the setter reads it as pt-BR (day
            // first) whatever the current culture, so "03/04/2024" reads back as 3 April.
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // This is the same round trip for Edicao: the getter keeps seconds but drops
            // milliseconds, so writing back what was read loses them.
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        #endregion

        /// <summary>
        /// These strings sit beside the numeric keys; nothing in this class converts between them
        /// and AdministradoraID or EstabelecimentoID.
        /// </summary>
        [NotMapped]
        public string AdministradoraGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        #endregion
    }
}
