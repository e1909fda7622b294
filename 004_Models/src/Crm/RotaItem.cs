/*
 * Maps one stop of a Rota, tying it to a Tarefa at position Sequencia.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.RotaItem")]
    [TrackChanges("RotaItem", "CRM/RotaItem")]
    public class RotaItem
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long RotaID { get; set; }

        public long TarefaID { get; set; }

        /// <summary>
        /// An int, unlike the byte Sequencia in FluxoTrabalhoProcesso, so positions are not capped
        /// at 255.
        /// </summary>
        public int Sequencia { get; set; }


        public virtual Rota Rota { get; set; }

        public virtual Tarefa Tarefa { get; set; }

    }
}
