/*
 * Maps a Romaneio owned by an Empresa and a Pessoa, and optionally an Estabelecimento, with its
 * RomaneioItem lines. Its delivery and return each split into a date and a separate time. Unstored
 * read-only properties build display text and totals from the lines. They skip every line whose
 * Status is Cancelou and, for money and codes, every line whose Movimento is null. The payment
 * list also needs each payment's FormaPagamento to be loaded.
 */
namespace Models.Movimentacao
{
    using Enumerador;
    using Enumerador.Movimentacao;
    using Models.dbo;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;

    [Table("Movimentacao.Romaneio")]
    public class Romaneio
    {
        public Romaneio()
        {
            // An empty set lets the count, totals and lists below give zero or empty text on a new
            // Romaneio instead of throwing.
            this.RomaneioItem = new HashSet<RomaneioItem>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Nullable<long> EstabelecimentoID { get; set; }
        public byte Situacao { get; set; }
        public long PessoaID { get; set; }
        public string Codigo { get; set; }
        public System.DateTime DataEntrega { get; set; }
        public System.TimeSpan DataEntregaHora { get; set; }
        public Nullable<System.DateTime> DataRetorno { get; set; }
        public Nullable<System.TimeSpan> DataRetornoHora { get; set; }
        public string Observacao { get; set; }
        public long KMSaida { get; set; }
        public long KMChegada { get; set; }
        public byte SincronizacaoStatus { get; set; }
        public byte SincronizacaoTipo { get; set; }
        public Nullable<long> SincronizacaoID { get; set; }

        public virtual Pessoa Pessoa { get; set; }
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<RomaneioItem> RomaneioItem { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<RomaneioSituacao>.GetDescription(Situacao);
            }
        }

        [NotMapped]
        public string DataEntregaFormatado
        {
            get
            {
                // Shows the date in the current culture's short form, then the hours and minutes
                // of the TimeSpan. A TimeSpan of one day and 2:30 shows as 02:30, because days are
                // dropped.
                return DataEntrega.ToShortDateString() + " " + DataEntregaHora.ToString(@"hh\:mm");
            }
            // Writes are ignored, so binding a value here changes neither DataEntrega nor
            // DataEntregaHora.
            set { }
        }

        [NotMapped]
        public string DataRetornoFormatado
        {
            get
            {
                // With no return date the text is empty. With a date but no DataRetornoHora, only
                // the date is shown.
                if (DataRetorno == null)
                {
                    return String.Empty;
                }
                if (DataRetornoHora == null)
                {
                    return DataRetorno.Value.ToShortDateString();
                }
                // Follows the same hh:mm rule as delivery: any days in DataRetornoHora are not
                // shown.
                return DataRetorno.Value.ToShortDateString() + " " + DataRetornoHora.Value.ToString(@"hh\:mm");
            }
            set { }
        }

        [NotMapped]
        public int QuantidadeMovimentacoes
        {
            get
            {
                // Counts lines with any status other than Cancelou, including lines whose
                // Movimento is null.
                return RomaneioItem.Where(w => w.Status != (byte)RomaneioItemStatus.Cancelou).Count();
            }
        }

        [NotMapped]
        public decimal Total
        {
            get
            {
                // Lines without a loaded Movimento add nothing, and an empty selection sums to 0.
                return RomaneioItem.Where(w => w.Movimento != null && w.Status != (byte)RomaneioItemStatus.Cancelou).Sum(x => x.Movimento.Total);
            }
        }

        [NotMapped]
        public string TotalFormatado
        {
            get
            {
                // The N format uses the current culture's separators; under en-US, 1234.5 shows as
                // 1,234.50.
                return Total.ToString("N");
            }
        }

        [NotMapped]
        public decimal TotalFrete
        {
            get
            {
                // Uses the same filter as Total but sums each Movimento's Frete.
                return RomaneioItem.Where(w => w.Movimento != null && w.Status != (byte)RomaneioItemStatus.Cancelou).Sum(s => s.Movimento.Frete);
            }
        }

        [NotMapped]
        public string TotalFreteFormatado
        {
            get
            {
                return TotalFrete.ToString("N");
            }
        }

        [NotMapped]
        public string MovimentoCodigos
        {
            get
            {
                var retorno = "";

                foreach (var romaneioItem in RomaneioItem.Where(w => w.Movimento != null && w.Status != (byte)RomaneioItemStatus.Cancelou))
                {
                    // The separator is added only once some text has built up, so a first code
                    // that gives empty text adds neither a value nor a comma.
                    if (!String.IsNullOrEmpty(retorno))
                    {
                        retorno += ", ";
                    }

                    retorno += romaneioItem.Movimento.Codigo;
                }

                return retorno;
            }
        }

        [NotMapped]
        public string MovimentoFormaPagamento
        {
            get
            {
                var retorno = "";

                foreach (var romaneioItem in RomaneioItem.Where(w => w.Movimento != null && w.Status != (byte)RomaneioItemStatus.Cancelou))
                {
                    // Lists every payment of every kept line in order, without removing repeats:
                    // two movements paid with the same form name it twice.
                    foreach (var item in romaneioItem.Movimento.MovimentoFormaPagamento)
                    {
                        if (!String.IsNullOrEmpty(retorno))
                        {
                            retorno += ", ";
                        }

                        // Throws NullReferenceException if a payment's FormaPagamento is not
                        // loaded.
                        retorno += item.FormaPagamento.Nome;
                    }
                }

                return retorno;
            }
        }

        /// <summary>
        /// This and the strings below are unstored, and no other member of this class reads or
        /// writes them.
        /// </summary>
        [NotMapped]
        public string DataEntregaSincroniza { get; set; }

        [NotMapped]
        public string DataRetornoSincroniza { get; set; }

        [NotMapped]
        public string UsuarioGUID { get; set; }

        [NotMapped]
        public string PessoaGUID { get; set; }

        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
    }
}
