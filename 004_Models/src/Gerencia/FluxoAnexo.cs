/*
 * Entity for table Gerencia.FluxoAnexo: a file path attached to one Fluxo by FluxoID. The file
 * extension is derived from that path.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Models.Gerencia
{
    [Table("Gerencia.FluxoAnexo")]
    public class FluxoAnexo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long FluxoID { get; set; }
        public string Caminho { get; set; }

        #region Não Mapeados
        /// <summary>
        /// Returns the text after the last dot, so "docs/a.tar.gz" gives "gz". A path with no dot
        /// is returned whole, and a null Caminho throws.
        /// </summary>
        [NotMapped]
        public string Extensao { get { return Caminho.Split('.').Last(); } }
        #endregion
    }
}
