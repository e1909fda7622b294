/*
 * Entity for the Bi.MenuBi table: a BI menu entry with a title, owning company, user and module,
 * holding its per-user links in the MenuBiUsuario collection.
 */
namespace Models.Bi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.MenuBi")]
    public partial class MenuBi
    {
        public MenuBi()
        {
            // Empty set, so user links can be added to a new menu before saving.
            this.MenuBiUsuario = new HashSet<MenuBiUsuario>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public string Titulo { get; set; }
        public int EmpresaID { get; set; }
        public string UsuarioID { get; set; }
        public short ModuloID { get; set; }

        public virtual ICollection<MenuBiUsuario> MenuBiUsuario { get; set; }
        /// <summary>
        /// Navigation to the Empresa type in the dbo namespace, not to the Gerenciador one.
        /// </summary>
        public virtual dbo.Empresa Empresa { get; set; }
    }
}
