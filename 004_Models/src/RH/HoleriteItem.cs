/*
 * Holds one payslip file entry of a Holerite batch, tied to it through HoleriteID.
 */
namespace Models.RH
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RH.HoleriteItem")]
    public class HoleriteItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public System.Int64 HoleriteID { get; set; }
        /// <summary>
        /// Nullable, so an item can exist with no Pessoa; Arquivo is a plain string with no length
        /// or format rule in this class.
        /// </summary>
        public long? PessoaID { get; set; }
        public string Arquivo { get; set; }

        public virtual Holerite Holerite { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
    }
}
