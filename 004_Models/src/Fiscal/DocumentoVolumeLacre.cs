/*
 * One seal number of a packed volume, linked to it by the required DocumentoVolumeID. It reaches
 * the document only through DocumentoVolume, having no DocumentoID of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoVolumeLacre")]
    public class DocumentoVolumeLacre
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long DocumentoVolumeID { get; set; }
        public string Numero { get; set; }

        [ForeignKey("DocumentoVolumeID")]
        public virtual DocumentoVolume DocumentoVolume { get; set; }
    }
}
