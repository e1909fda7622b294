/*
 * Maps a row of Contrato.ContratoSocio to its contract, which ContratoID always requires, and to a
 * registered person only when PessoaID is set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Contratos
{
    /// <summary>A partner named on a contract, optionally linked to a registered person.</summary>
    [Table("Contrato.ContratoSocio")]
    public class ContratoSocio
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoID { get; set; }

        /// <summary>
        /// Limited to 100 characters but not Required, so a null name still passes validation.
        /// </summary>
        [StringLength(100, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        public bool Responsavel { get; set; }
        public long? PessoaID { get; set; }
        public string Telefone1 { get; set; }
        public string Telefone2 { get; set; }

        public virtual Contrato Contrato { get; set; }
        /// <summary>
        /// Null whenever PessoaID is null.
        /// </summary>
        public virtual Pessoa Pessoa { get; set; }
    }
}
