/*
 * Maps one row of table Estoque.CotacaoCompraFornecedor, which ties one CotacaoCompra to one
 * Pessoa and holds a payment form, a note and three boolean flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Estoque
{
    [Table("Estoque.CotacaoCompraFornecedor")]
    public class CotacaoCompraFornecedor
    {
        public CotacaoCompraFornecedor()
        {
      
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [SkipTracking(false)]
        public long CotacaoCompraID { get; set; }

        public long PessoaID { get; set; }

        public string FormaPagamento { get; set; }
        public string Observacao { get; set; }


        /// <summary>
        /// The three flags are independent stored booleans; nothing in this class ties them to each
        /// other or to the parent's Situacao.
        /// </summary>
        public bool EmailCotacao { get; set; }
        public bool EmailPedido { get; set; }
        public bool Finalizado { get; set; }

        public virtual CotacaoCompra CotacaoCompra { get; set; }

        public virtual Pessoa Pessoa { get; set; }
    }
}
