/*
 * Entity row for a delivery area of one establishment in a company, holding coordinate text, a
 * monetary value and a byte type. By Entity Framework naming convention, the virtual Empresa and
 * Estabelecimento navigations pair with EmpresaID and EstabelecimentoID.
 */
using Enumerador;
using Enumerador.Geral;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Delivery
{
    [Table("Delivery.Area")]
    public class Area
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// [Required] rejects a null value and, by default, an empty string when the entity is
        /// validated.
        /// </summary>
        [Required]
        public string LonLat { get; set; }
        public string Lon { get; set; }
        public string Lat { get; set; }
        [Column(TypeName ="money")]
        public decimal Valor { get; set; }
        public byte Tipo { get; set; }
        

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        
    }
}
