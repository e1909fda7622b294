/*
 * Entity for the Empresa table in the manager database. It holds a company's GUID, name, optional
 * database GUID and a separate int EmpresaID, with its establishments as a child collection.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class Empresa
    {
        public Empresa()
        {
            // Empty set, so a new company can take establishments before EF loads any.
            this.Estabelecimento = new HashSet<Estabelecimento>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public string Nome { get; set; }
        public Nullable<Guid> BaseDadosGuid { get; set; }
        public int EmpresaID { get; set; }
        public bool AcompanharSincronizador { get; set; }

        public virtual ICollection<Estabelecimento> Estabelecimento { get; set; }
    }
}
