using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.Inventario")]
    public class Inventario
    {
        public Inventario()
        {
            this.InventarioItem = new HashSet<InventarioItem>();
        }

        [Key]
        public int ID { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public DateTime Data { get; set; }
        public string Descricao { get; set; }
        public byte Motivo { get; set; }
        public DateTime Referencia { get; set; }

        public virtual ICollection<InventarioItem> InventarioItem { get; set; }

        [NotMapped]
        public string ReferenciaFormatado { get { return Referencia.ToString("dd/MM/yyyy"); } }
    }
}
