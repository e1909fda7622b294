/*
 * Maps a row of Configuracao.DispositivoMarketPlace joining a device, by DispositivoID, to a
 * marketplace; only the marketplace has a navigation property here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Configuracao
{
    /// <summary>
    /// A marketplace enabled on a device (Dispositivo.DispositivoMarketPlace, by DispositivoID).
    /// </summary>
    [Table("Configuracao.DispositivoMarketPlace")]
    public class DispositivoMarketPlace
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int DispositivoID { get; set; }

        public int MarketPlaceID { get; set; }

        public virtual MarketPlace MarketPlace { get; set; }

        /// <summary>
        /// Not stored: the marketplace's GUID travels with the object in memory, while only
        /// MarketPlaceID reaches the database.
        /// </summary>
        [NotMapped]
        public string MarketPlaceGuid { get; set; }
    }
}
