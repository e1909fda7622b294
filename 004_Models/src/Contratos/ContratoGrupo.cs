/*
 * Entity Framework entity for a contract group stored in table Contrato.ContratoGrupo, holding a
 * required name, an optional short code and the owning company. It is marked with TrackChanges
 * under its own label and path.
 */
using Enumerador;
using Enumerador.Contrato;
using Infra;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Models.Contratos
{
    [TrackChanges(@"Grupo de Contrato", @"Contratos/ContratoGrupo")]
    [Table(@"Contrato.ContratoGrupo")]
    public class ContratoGrupo
    {
        [Key]
        public Int64 ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// In the validation message, {0} becomes the field name and {1} the maximum length, so a
        /// Nome over 80 characters fails with that text.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = @"Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        [StringLength(30, ErrorMessage = @"Limite do campo {0} é {1} caracteres")]
        public String Codigo { get; set; }

        /// <summary>
        /// By Entity Framework naming convention, EmpresaID is the foreign key behind the virtual
        /// Empresa navigation.
        /// </summary>
        public Int32 EmpresaID { get; set; }
        public virtual Empresa Empresa { get; set; }
    }
}
