/*
 * Maps a dbo.PessoaSocio row marking a Pessoa, with a Majoritario flag.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Seguranca;
    using ViewModels;
    
    [TrackChanges("PessoaSocio", "Adm/PessoaSocio"), Table("dbo.PessoaSocio")]
    public class PessoaSocio
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }
        public bool Majoritario { get; set; }

        /// <summary>
        /// Pessoa is not virtual, so EF proxies cannot lazy-load it; it is set only when loaded
        /// along with the query.
        /// </summary>
        public Pessoa Pessoa { get; set; }
    }
}
