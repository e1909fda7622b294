/*
 * Maps one link between a RegraDesconto and a Categoria by their int IDs, with navigation
 * properties to both.
 */
namespace Models.Movimentacao
{
    using Models.Financeiro;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraDescontoCategoria")]
    public class RegraDescontoCategoria
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int RegraDescontoID { get; set; }
        public int CategoriaID { get; set; }
    
        public virtual RegraDesconto RegraDesconto { get; set; }
        public virtual Categoria Categoria { get; set; }
    
        /// <summary>
        /// Both Guid strings are unstored, and this class does not link them to RegraDescontoID or
        /// CategoriaID.
        /// </summary>
        [NotMapped]
        public string RegraDescontoGuid { get; set; }

        [NotMapped]
        public string CategoriaGuid { get; set; }
    }
}
