/*
 * Names one organization chart of a company and owns its OrganogramaItem rows through a
 * collection.
 */
namespace Models.RH
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RH.Organograma")]
    public class Organograma
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public string Nome { get; set; }

        public virtual ICollection<OrganogramaItem> OrganogramaItem { get; set; }

        /// <summary>
        /// Sets an empty HashSet so OrganogramaItem is never null on a new instance and Add works
        /// before any load.
        /// </summary>
        public Organograma()
        { 
            this.OrganogramaItem = new HashSet<OrganogramaItem>();
        }
    }
}
