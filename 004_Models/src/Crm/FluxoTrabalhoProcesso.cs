/*
 * Join row placing one Processo in one FluxoTrabalho, stored in CRM.FluxoTrabalhoProcesso; the
 * workflow reaches these rows through its FluxoTrabalhoProcesso collection.
 */
using Enumerador.CRM;
using Infra;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.FluxoTrabalhoProcesso")]
    public class FluxoTrabalhoProcesso
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long ProcessoID { get; set; }

        public long FluxoTrabalhoID { get; set; }

        /// <summary>
        /// A byte, so order positions range from 0 to 255.
        /// </summary>
        public byte Sequencia { get; set; }


        public virtual Processo Processo { get; set; }

        public virtual FluxoTrabalho FluxoTrabalho { get; set; }

    }
}
