/*
 * Maps a text attached to a Documento, optionally linked to an InformacaoComplementar record and
 * to a Movimento. Texto is stored on the row itself. Entity Framework ignores the NotMapped
 * MovimentoGUID, so setting it does not change MovimentoID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoInformacaoComplementar")]
    public class DocumentoInformacaoComplementar
    {
        [Key]
        public long ID { get; set; }
        public long DocumentoID { get; set; }
        public long? InformacaoComplementarID { get; set; }
        public long? MovimentoID { get; set; }
        public string Texto { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("InformacaoComplementarID")]
        public virtual InformacaoComplementar InformacaoComplementar { get; set; }
        [ForeignKey("MovimentoID")]
        public virtual Models.Movimentacao.Movimento Movimento { get; set; }

        [NotMapped]
        public string MovimentoGUID { get; set; }
    }
}
