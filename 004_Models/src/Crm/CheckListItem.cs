/*
 * Maps one named entry of a check list to the CRM.CheckListItem table, tied to its parent through
 * CheckListID and the CheckList navigation.
 */
using Models.dbo;
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.CheckListItem")]
    public class CheckListItem
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        /// <summary>
        /// Non-nullable, so every item must belong to a check list; EF pairs it with the CheckList
        /// navigation by name plus ID.
        /// </summary>
        public long CheckListID { get; set; }

        [Required]
        [StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        public virtual CheckList CheckList { get; set; }
    }
}
