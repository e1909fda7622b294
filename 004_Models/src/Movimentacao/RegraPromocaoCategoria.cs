/*
 * Maps one link between a RegraPromocao, by long key, and a Categoria, by int key, with navigation
 * properties to both.
 */
namespace Models.Movimentacao
{
    using Models.Financeiro;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoCategoria")]
    public class RegraPromocaoCategoria
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public int CategoriaID { get; set; }

        public virtual Categoria Categoria { get; set; }
        public virtual RegraPromocao RegraPromocao { get; set; }

        /// <summary>
        /// Unstored, and not tied to CategoriaID in this class.
        /// </summary>
        [NotMapped]
        public string CategoriaGuid { get; set; }
    }
}
