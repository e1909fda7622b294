/*
 * Entity Framework maps this class to one Sped.IBPTImpostos row. It holds the federal (national
 * and imported), state and municipal figures for one NCM under its IBPT parent. It keeps the NCM
 * as text with an optional NCMID, along with a version string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.IBPTImpostos")]
    public class IBPTImpostos
    {
        [Key]
        public int ID { get; set; }
        public decimal Estadual { get; set; }
        public int IBPTID { get; set; }
        public decimal ImportadosFederal { get; set; }
        public decimal Municipal { get; set; }
        public string NCM { get; set; }
        public int? NCMID { get; set; }
        public decimal NacionalFederal { get; set; }
        public byte UFID { get; set; }
        public string Versao { get; set; }

        /// <summary>
        /// Binds the IBPT navigation to the required IBPTID column, so every tax row must belong to
        /// an IBPT.
        /// </summary>
        [ForeignKey("IBPTID")]
        public virtual IBPT IBPT { get; set; }
    }
}
