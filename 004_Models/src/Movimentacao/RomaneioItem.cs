/*
 * Maps one line of a Romaneio, tying it to a Movimento with an Endereco, an Observacao, a decimal
 * PesoTotal and a byte Status. Romaneio's totals and lists leave out lines whose Status is
 * Cancelou.
 */
namespace Models.Movimentacao
{
    using Enumerador;
    using Enumerador.Movimentacao;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RomaneioItem")]
    public class RomaneioItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RomaneioID { get; set; }
        public long MovimentoID { get; set; }
        public string Endereco { get; set; }
        public string Observacao { get; set; }
        public decimal PesoTotal { get; set; }
        public byte Status { get; set; }
    
        public virtual Romaneio Romaneio { get; set; }
        public virtual Movimento Movimento { get; set; }

        [NotMapped]
        public string StatusNome
        {
            get
            {
                // The text comes from GenericEnum for RomaneioItemStatus, given the stored byte,
                // and is recomputed on each read.
                return GenericEnum<RomaneioItemStatus>.GetDescription(Status);
            }
        }

        /// <summary>
        /// Unstored; MovimentoID is not set from it here.
        /// </summary>
        [NotMapped]
        public string MovimentoGUID { get; set; }
    }
}
