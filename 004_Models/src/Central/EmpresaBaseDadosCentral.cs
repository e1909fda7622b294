/*
 * Entity mapped to Gerencia.BaseDados: a named row whose Conexao string EntitiesCentralContext
 * decodes and returns when an EmpresaCentral points at its ID.
 */
using System;

namespace Models.Central
{
    using System;
	using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Gerencia.BaseDados")]
    public partial class EmpresaBaseDadosCentral
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public string Nome { get; set; }
        public string Conexao { get; set; }
    }
}
