/*
 * Maps a Financeiro.ConciliacaoBancariaTransacaoNaoConciliada row under a ConciliacaoBancaria. The
 * row records a transaction's Tipo, Data, Valor, Status and three strings of up to 250 characters.
 * Two get-only properties format Data and Valor for display each time they are read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoBancariaTransacaoNaoConciliada")]
    public class ConciliacaoBancariaTransacaoNaoConciliada
    {
        public ConciliacaoBancariaTransacaoNaoConciliada()
        {
            
        }

        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Status is a raw byte; no enum is tied to it in this class.
        /// </summary>
        public byte Status { get; set; }

        public int ConciliacaoBancariaID { get; set; }

        /// <summary>
        /// Tipo here is a free string, unlike the byte Tipo fields of the other classes.
        /// </summary>
        public string Tipo { get; set; }
        public DateTime Data { get; set; }
        public decimal Valor { get; set; }

        /// <summary>
        /// StringLength caps each of these three strings at 250 characters when validated. The
        /// message fills {0} with the field name and {1} with 250.
        /// </summary>
        [Display(Description = "Identificador")]
        [StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Identificador { get; set; }

        [Display(Description = "Descricao")]
        [StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Descricao { get; set; }

        [Display(Description = "CodigoSeguranca")]
        [StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string CodigoSeguranca { get; set; }

        public virtual ConciliacaoBancaria ConciliacaoBancaria { get; set; }

        public String DataFormatada
        {
            get
            {
                // Formatted with the current culture's short date pattern; the time part is
                // dropped.
                return this.Data.ToShortDateString();
            }
        }

        public String ValorFormatado
        {
            get
            {
                // The "N" format adds group separators and uses the culture's default number of
                // decimals. For example, 1234.5 gives 1,234.50 under en-US, and -50 gives -50.00.
                return this.Valor.ToString("N");
            }
        }
    }
}
