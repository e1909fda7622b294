/*
 * Maps one value row of a RegraDesconto that holds three decimals, De, Ate and Valor, and two byte
 * codes, Tipo and MovimentoTipo.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraDescontoTabela")]
    public class RegraDescontoTabela
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int RegraDescontoID { get; set; }
        public decimal De { get; set; }
        public decimal Ate { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// Both codes are raw bytes with no enum or description mapped here, and nothing in this
        /// class checks De against Ate.
        /// </summary>
        public byte Tipo { get; set; }
        public byte MovimentoTipo { get; set; }

        public virtual RegraDesconto RegraDesconto { get; set; }

        [NotMapped]
        public string RegraDescontoGuid { get; set; }
    }
}
