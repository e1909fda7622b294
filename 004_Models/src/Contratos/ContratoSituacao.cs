using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Contratos
{
    /// <summary>
    /// A contract's situation within a company; Tipo marks the situations the renewal, closing
    /// and cancelling jobs look for (ContratoSituacaoTipo).
    /// </summary>
    [Table("Contrato.ContratoSituacao")]
    public class ContratoSituacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        public byte Tipo { get; set; }

        public virtual Empresa Empresa { get; set; }
    }
}
