/*
 * Describes one node of an Organograma, with a name, a byte Tipo and optional links to a person, a
 * department and another item.
 */
namespace Models.RH
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RH.OrganogramaItem")]
    public class OrganogramaItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long OrganogramaID { get; set; }
        /// <summary>
        /// Nullable and with no navigation property in this class, so whatever item it names has to
        /// be looked up by this value.
        /// </summary>
        public System.Int64? OrganogramaItemID { get; set; }
        public long? PessoaID { get; set; }
        public string Nome { get; set; }
        public int? DepartamentoID { get; set; }
        public byte Tipo { get; set; }

        public virtual Organograma Organograma { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Departamento Departamento { get; set; }
    }
}
