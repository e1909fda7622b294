/*
 * Join row attaching one CheckList to one Processo, reached from Processo.ProcessoCheckList; both
 * keys are non-nullable, so each row needs both ends.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.ProcessoCheckList")]
    public class ProcessoCheckList
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long ProcessoID { get; set; }

        public long CheckListID { get; set; }


        public virtual Processo Processo { get; set; }

        public virtual CheckList CheckList { get; set; }

    }
}
