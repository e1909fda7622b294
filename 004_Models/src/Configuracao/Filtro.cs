/*
 * Maps a saved filter in Configuracao.Filtro, owned by a company and user and tied to a screen
 * name. Its field-value pairs are FiltroItem rows that point back through FiltroID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.Filtro")]
    public class Filtro
    {
        /// <summary>
        /// Starting with an empty HashSet lets code add items to a new filter without a null check.
        /// </summary>
        public Filtro()
        {
            this.FiltroItem = new HashSet<FiltroItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public virtual dbo.Empresa Empresa { get; set; }
        public int EmpresaID { get; set; }
        public string UsuarioID { get; set; }
        [Required]
        public string Nome { get; set; }
        public string Tela { get; set; }
        public virtual ICollection<FiltroItem> FiltroItem { get; set; }
    }
}
