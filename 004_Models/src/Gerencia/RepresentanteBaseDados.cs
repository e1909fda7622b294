/*
 * Link row pairing one Representante with one BaseDados by ID. It declares no navigation
 * properties, so reaching either side goes through the ID fields or through
 * Representante.RepresentanteBaseDados.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.RepresentanteBaseDados")]
    public class RepresentanteBaseDados
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long RepresentanteID { get; set; }
        public long BaseDadosID { get; set; }
    }
}
