/*
 * Maps a payment header row of Financeiro.Pagamento for Entity Framework. Each header owns
 * PagamentoItem rows, which point back to it through their PagamentoID key, and holds the company,
 * establishment, totals and authorization fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.Pagamento")]
    public class Pagamento
    {
        public Pagamento()
        {
            // Starts the item set empty, so code can add lines to a new payment before it is saved
            // without first checking for null.
            this.PagamentoItem = new HashSet<PagamentoItem>();
        }

        [Key]
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public DateTime? DataAutorizacao { get; set; }
        public byte Situacao { get; set; }
        public byte Tipo { get; set; }
        public decimal Total { get; set; }
        public decimal TotalTaxa { get; set; }
        public string UsuarioAutorizacaoID { get; set; }
        public string UsuarioCriouID { get; set; }

        public virtual ICollection<PagamentoItem> PagamentoItem { get; set; }

        /// <summary>
        /// Codes for Situacao.
        /// </summary>
        public enum Situacoes
        {
            Aberto = 0,
            Pago = 1,
            Cancelado = 2
        }
    }
}
