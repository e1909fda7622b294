/*
 * Maps a CentroResultado row of one company to Financeiro.CentroResultado. Both a code and a name
 * are required and length-limited, and two NotMapped strings are built from them for display.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    #region CentroResultado
    [TrackChanges("Centro de Resultado", "/Financeiro/CentroResultado")]
    [Table("Financeiro.CentroResultado")]
    public class CentroResultado
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public short Status { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Boleano)]
        public bool Ativo { get; set; }
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        /// <summary>
        /// Codigo allows up to 30 characters. CodigoNome joins code and name, so Codigo "101" and
        /// Nome "Vendas" read as "101 - Vendas", and a null part prints as empty text.
        /// </summary>
        [Display(Description = "Código"), Required, StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        //NAVEGAÇÃO

        public virtual Models.dbo.Empresa Empresa { get; set; }

        //EXTRA

        [NotMapped]
        public string CodigoNome { get { return $"{Codigo} - {Nome}"; } }
        /// <summary>
        /// Gives Ativo as the text Sim or Não. It is computed on read and never stored.
        /// </summary>
        [NotMapped]
        public string AtivoFormatado { get { return Ativo ? "Sim" : "Não"; } }
    }
    #endregion
}
