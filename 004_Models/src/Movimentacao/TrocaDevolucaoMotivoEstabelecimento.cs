/*
 * Entity for table Movimentacao.TrocaDevolucaoMotivoEstabelecimento: one link row joining a
 * TrocaDevolucaoMotivo, by its int ID, to an establishment, by its long ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Movimentacao;

namespace Models.Movimentacao
{
    [Table("Movimentacao.TrocaDevolucaoMotivoEstabelecimento")]
    public class TrocaDevolucaoMotivoEstabelecimento
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int TrocaDevolucaoMotivoID { get; set; }
        public long EstabelecimentoID { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Not stored; text kept in memory alongside EstabelecimentoID.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }


    }
}
