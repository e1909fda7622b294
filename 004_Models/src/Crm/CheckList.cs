/*
 * Maps a named CRM.CheckList row owned by an Empresa, together with its CheckListItem children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ViewModels;
using Models.dbo;

namespace Models.Crm
{
    [TrackChanges("Check-List", "CRM/CheckList"), Table("CRM.CheckList")]
    public class CheckList
    {
        public CheckList()
        {
            // Starting with an empty set lets a new CheckList take items before it is saved, and
            // code iterating CheckListItem on a new instance meets no null.
            this.CheckListItem = new HashSet<CheckListItem>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// Nome is required and at most 80 characters; in the error message {0} becomes the field
        /// name and {1} the limit.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual ICollection<CheckListItem> CheckListItem { get; set; }
    }
}
