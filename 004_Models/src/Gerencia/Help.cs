/*
 * Entity for table Gerencia.Help: a help entry per company, active or not, with title,
 * description, link, code and video text. It owns three child lists: field help, links and news.
 * HelpCampo, HelpLink and HelpNoticia point back to it only by HelpID and have no navigation to
 * Help.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Help")]
    public class Help
    {
        /// <summary>
        /// The child lists start empty, so entries can be added before the entry is saved.
        /// </summary>
        public Help()
        {
            this.HelpCampo = new HashSet<HelpCampo>();
            this.HelpLink = new HashSet<HelpLink>();
            this.HelpNoticia = new HashSet<HelpNoticia>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public bool Ativo { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Link { get; set; }
        public string Codigo { get; set; }
        public string Video { get; set; }

        #region Rels
        public virtual ICollection<HelpCampo> HelpCampo { get; set; }
        public virtual ICollection<HelpLink> HelpLink { get; set; }
        public virtual ICollection<HelpNoticia> HelpNoticia { get; set; }
        #endregion

        #region Não mapeados
        /// <summary>
        /// Returns "Sim" when Ativo is true and "Não" otherwise. It is computed on read.
        /// </summary>
        [NotMapped]
        public string AtivoFormatado { get {
                if (!Ativo) {
                    return "Não";
                }
                return "Sim";
            } }
        #endregion
    }
}
