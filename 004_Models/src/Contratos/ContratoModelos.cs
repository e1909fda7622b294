/*
 * Entity Framework entity for a contract template stored in Contrato.ContratoModelos, with a
 * required name, its content and the owning company. It is marked with TrackChanges under its own
 * label and path.
 */
using Infra;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Models.Contratos
{
    [TrackChanges(@"Modelo de Contrato", @"Contratos/ContratoModelos")]
    [Table(@"Contrato.ContratoModelos")]
    public class ContratoModelos
    {
        [Key]
        public Int64 ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = @"Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        /// <summary>
        /// Conteudo has no StringLength attribute, so validation puts no limit on its length,
        /// unlike Nome.
        /// </summary>
        [SkipTracking(false)]
        public String Conteudo { get; set; }

        /// <summary>
        /// By Entity Framework naming convention, EmpresaID is the foreign key behind the virtual
        /// Empresa navigation.
        /// </summary>
        public Int32 EmpresaID { get; set; }
        public virtual Empresa Empresa { get; set; }
    }
}
