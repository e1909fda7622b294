/*
 * Entity row for an exclusion area of a company, with coordinate text and a description. Unlike
 * the delivery area, it has no establishment, value or type, and its Empresa navigation pairs with
 * EmpresaID by convention.
 */
using Enumerador;
using Enumerador.Geral;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Delivery
{
    [Table("Delivery.AreaExclusao")]
    public class AreaExclusao
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        public string LonLat { get; set; }
        public string Lon { get; set; }
        public string Lat { get; set; }
        public string Descricao { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        
    }
}
