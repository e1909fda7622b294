/*
 * Entity mapped to Gerencia.Assinatura. A null BaseDadosID makes both lookups in
 * EntitiesCentralContext fall back to "Empresa", and EmpresaGUID is the match key for
 * GetNomeBancoPorGuid.
 */
using System;

namespace Models.Central
{
    using System;
	using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Gerencia.Assinatura")]
    public partial class EmpresaCentral
    {
        [Key]
        public long ID { get; set; }
        public Nullable<long> BaseDadosID { get; set; }
        public System.Guid EmpresaGUID { get; set; }
    }
}
