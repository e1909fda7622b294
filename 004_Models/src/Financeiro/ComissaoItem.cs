/*
 * Maps a Financeiro.ComissaoItem row that attaches an Item to a Comissao with a byte Tipo, a
 * decimal Valor and a Calcula flag. Display descriptions and SkipTracking attributes label the
 * editable fields. The [NotMapped] strings carry the item name and the GUIDs of the related
 * Comissao and Item without storing them.
 */
using Enumerador;
using Enumerador.Seguranca;
using Models.dbo;
using Models.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoItem")]
    public class ComissaoItem 
    {

        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public int ComissaoID { get; set; }
        public long ItemID { get; set; }

        [NotMapped]
        [Display(Description = "Específico - Produto/Serviço")]
        public string ItemNome
        {
            get;
            set;
        }

        /// <summary>
        /// SkipTracking names Enumerador.Financeiro.TipoValor as the enum behind this byte;
        /// ComissaoRatear.Tipo and ComissaoTabela.Tipo use the same enum.
        /// </summary>
        [Display(Description = "Específico - Tipo")]
        [SkipTracking(AuditoriaCampoTipo.SelectListItemEnum, typeof(Enumerador.Financeiro.TipoValor))]
        public byte Tipo { get; set; }

        /// <summary>
        /// Unlike Valor in ComissaoRatear and ComissaoTabela, this Valor has no SkipTracking
        /// attribute.
        /// </summary>
        [Display(Description = "Específico - Valor")]
        public decimal Valor { get; set; }

        public bool Calcula { get; set; }

        public virtual Comissao Comissao { get; set; }
        public virtual Models.Movimentacao.Item Item { get; set; }
    
        /// <summary>
        /// The GUIDs are held as strings with no column; ComissaoID and ItemID remain the stored
        /// links.
        /// </summary>
        [NotMapped]
        public string ComissaoGuid { get; set; }

        [NotMapped]
        public string ItemGuid { get; set; }
    }
}
