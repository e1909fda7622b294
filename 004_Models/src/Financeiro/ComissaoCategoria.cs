/*
 * Joins a Comissao to a Categoria from Models.Movimentacao by their int keys, one row per pair.
 * The NotMapped GUID and name strings live only in memory and hold the GUIDs as text rather than
 * as Guid values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoCategoria")]
    public class ComissaoCategoria
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int ComissaoID { get; set; }
        public int CategoriaID { get; set; }

        //NAVEGAÇÃO
        public virtual Comissao Comissao { get; set; }
        public virtual Categoria Categoria { get; set; }

        //EXTRA
        [NotMapped]
        public string ComissaoGuid { get; set; }
        [NotMapped]
        public string CategoriaGuid { get; set; }
        /// <summary>
        /// The Display description is attached to CategoriaNome, which is NotMapped and so is never
        /// read from or written to the table.
        /// </summary>
        [Display(Description = "Categorias que não farão parte da comissão")]
        [NotMapped]
        public string CategoriaNome { get; set; }
    }
}
