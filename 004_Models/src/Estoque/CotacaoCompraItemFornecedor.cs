/*
 * Maps one row of table Estoque.CotacaoCompraItemFornecedor: the quantity, price, byte PrazoDias
 * and optional ValidadePreco that one Pessoa gives for one CotacaoCompraItem, with an Escolhido
 * flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Estoque
{
    [Table("Estoque.CotacaoCompraItemFornecedor")]
    public class CotacaoCompraItemFornecedor
    {
        public CotacaoCompraItemFornecedor()
        {
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [SkipTracking(false)]
        public long CotacaoCompraItemID { get; set; }

        public long PessoaID { get; set; }

        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        /// <summary>
        /// A byte, so it only holds 0 to 255.
        /// </summary>
        public byte PrazoDias { get; set; }
        public DateTime? ValidadePreco { get; set; }

        /// <summary>
        /// Stored per row; nothing in this class keeps it to one true row per CotacaoCompraItem.
        /// </summary>
        public bool Escolhido { get; set; }

        public virtual CotacaoCompraItem CotacaoCompraItem { get; set; }

        public virtual Pessoa Pessoa { get; set; }
    }
}
