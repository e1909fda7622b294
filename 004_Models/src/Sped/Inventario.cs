/*
 * Entity Framework maps this class to an inventory header for one company and establishment. It
 * holds its date, reference date and byte reason code, and its items hang off it as InventarioItem
 * rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    /// <summary>
    /// A stock inventory for the SPED (block H), with its items.
    /// </summary>
    [Table("Sped.Inventario")]
    public class Inventario
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public DateTime Data { get; set; }
        public string Descricao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Motivo { get; set; }
        public DateTime Referencia { get; set; }

        public virtual ICollection<InventarioItem> InventarioItem { get; set; }

        /// <summary>
        /// ReferenciaFormatado is a plain stored string, not computed from Referencia, so the two
        /// are not kept in step automatically.
        /// </summary>
        [NotMapped]
        public string ReferenciaFormatado { get; set; }

        /// <summary>
        /// The item set starts empty, so items can be added to a new inventory before saving.
        /// </summary>
        public Inventario()
        {
            InventarioItem = new HashSet<InventarioItem>();
        }
    }
}
