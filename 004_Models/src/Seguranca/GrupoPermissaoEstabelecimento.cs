/*
 * Entity Framework maps this class to one row per group and establishment, which says whether the
 * group may work there.
 */
namespace Models.Seguranca
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>Whether a permission group may work in one establishment.</summary>
    [Table("Seguranca.GrupoPermissaoEstabelecimento")]
    public class GrupoPermissaoEstabelecimento
    {
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// The key is a string because it holds the Identity role Id of a GrupoPermissao.
        /// </summary>
        public string GrupoPermissaoID { get; set; }

        [Display(Name = "Estabelecimento")]
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// A row can exist with Acesso false, so the presence of a row alone does not grant access.
        /// </summary>
        public bool Acesso { get; set; }

        [ForeignKey("GrupoPermissaoID")]
        public virtual GrupoPermissao GrupoPermissao { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>Filled for the audit text only.</summary>
        [NotMapped]
        public string EstabelecimentoNome { get; set; }
    }
}
