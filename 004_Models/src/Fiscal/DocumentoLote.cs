/*
 * Maps a lot owned by a company and one of its establishments; the documents in the lot are listed
 * through DocumentoLoteItem link rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoLote")]
    public class DocumentoLote
    {
        public DocumentoLote()
        {
            // Starts empty so items can be added to a new lot before saving, without a null check.
            this.DocumentoLoteItem = new HashSet<DocumentoLoteItem>();
        }

        [Key]
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string Codigo { get; set; }

        public virtual ICollection<DocumentoLoteItem> DocumentoLoteItem { get; set; }
    }
}
