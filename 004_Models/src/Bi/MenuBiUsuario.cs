/*
 * Entity for the Bi.MenuBiUsuario table: links one BI menu to one user by pairing a MenuBiID with
 * a UsuarioID string.
 */
namespace Models.Bi
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.MenuBiUsuario")]
    public partial class MenuBiUsuario
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Foreign key behind the MenuBi navigation and the parent's MenuBiUsuario collection.
        /// </summary>
        public long MenuBiID { get; set; }
        public string UsuarioID { get; set; }

        public virtual MenuBi MenuBi { get; set; }
    }
}
