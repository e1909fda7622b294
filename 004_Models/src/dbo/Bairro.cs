/*
 * Names a Bairro inside a Municipio, which every row must have since MunicipioID is a non-nullable
 * int.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;

namespace Models.dbo
{
    [TrackChanges("Bairro", "Adm/Bairro")]
    public class Bairro
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public int MunicipioID { get; set; }

        public virtual Municipio Municipio { get; set; }

        /// <summary>
        /// BaseDadosID is NotMapped, so it lives in memory only and is never stored with the row.
        /// </summary>
        [NotMapped]
        public long BaseDadosID { get; set; }
    }
}
