/*
 * Entity for table Movimentacao.TrocaDevolucao: a record tied to one Movimento, Pessoa and
 * establishment, and optionally to a Caixa, a PlanoConta and a motive, with totals, a Tipo byte
 * and sync fields. It owns payment-form and item collections, both created empty in the
 * constructor. Read-only NotMapped properties turn Emissao, Tipo and the two totals into display
 * text. A group of NotMapped strings carries extra values that are never stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Movimentacao;

namespace Models.Movimentacao
{
    [TrackChanges("Troca/Devolução de Mercadória", "Movimentacao/TrocaDevolucao")]
    [Table("Movimentacao.TrocaDevolucao")]
    public class TrocaDevolucao
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public long MovimentoID { get; set; }
        public long PessoaID { get; set; }
        /// <summary>
        /// Nullable, so a record may have no Caixa; MovimentoID and PessoaID are plain long and
        /// always hold a value, 0 if never set.
        /// </summary>
        public long? CaixaID { set; get; }

        public byte Tipo { get; set; }
        public DateTime Emissao { get; set; }
        public decimal TotalMovimento { get; set; }
        public decimal TotalTrocaDevolucao { get; set; }
        public long? PlanoContaID { get; set; }
        public string Motivo { get; set; }
        /// <summary>
        /// A string, unlike the numeric foreign keys around it.
        /// </summary>
        public string UsuarioID { get; set; }
        public byte SincronizacaoStatus { get; set; }
        /// <summary>
        /// Nullable, while SincronizacaoStatus always holds a byte, 0 when never set.
        /// </summary>
        public int? SincronizacaoID { get; set; }
        public int? TrocaDevolucaoMotivoID { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Caixa Caixa { get; set; }
        public virtual Models.Seguranca.Usuario Usuario { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.Financeiro.PlanoConta PlanoConta { get; set; }
        public virtual Movimento Movimento { get; set; }
        public virtual TrocaDevolucaoMotivo TrocaDevolucaoMotivo { get; set; }

        public virtual ICollection<TrocaDevolucaoFormaPagamento> TrocaDevolucaoFormaPagamento { get; set; }
        public virtual ICollection<TrocaDevolucaoItem> TrocaDevolucaoItem { get; set; }

        public TrocaDevolucao()
        {
            // Both collections start empty, never null on a new instance, so lines can be added at
            // once.
            TrocaDevolucaoFormaPagamento = new HashSet<TrocaDevolucaoFormaPagamento>();
            TrocaDevolucaoItem = new HashSet<TrocaDevolucaoItem>();
        }

        /// <summary>
        /// Setter parses as pt-BR (day first) whatever the culture, matching the getter's fixed
        /// day/month/year pattern.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                return Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        /// <summary>
        /// Read-only: unlike the two properties above, Emissao has no text setter here, and
        /// EmissaoAPI below is a separate unmapped string that this class never parses into
        /// Emissao.
        /// </summary>
        [NotMapped]
        public string EmissaoFormatado
        {
            get
            {
                return Emissao.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                // Looked up through TrocaDevolucaoTipo from the raw Tipo byte on each read.
                return GenericEnum<TrocaDevolucaoTipo>.GetDescription(Tipo);
            }
        }

        [NotMapped]
        public string TotalMovimentoFormatado
        {
            get
            {
                // "N" uses the current culture with its default decimal places, so 1234.5 reads
                // 1,234.50 under en-US and 1.234,50 under pt-BR.
                return TotalMovimento.ToString("N");
            }
        }

        [NotMapped]
        public string TotalTrocaDevolucaoFormatado
        {
            get
            {
                // Same "N" formatting as TotalMovimentoFormatado, applied to TotalTrocaDevolucao.
                return TotalTrocaDevolucao.ToString("N");
            }
        }

        /// <summary>
        /// This and the following Guid and API strings are NotMapped, so they never reach the
        /// table; nothing in this class links them to the stored IDs or dates.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        [NotMapped]
        public string MovimentoGuid { get; set; }

        [NotMapped]
        public string PessoaGuid { get; set; }

        [NotMapped]
        public string PlanoContaGuid { get; set; }

        [NotMapped]
        public string EmissaoAPI { get; set; }

        [NotMapped]
        public string CaixaGuid { get; set; }

        [NotMapped]
        public string InclusaoAPI { get; set; }

        [NotMapped]
        public string EdicaoAPI { get; set; }

        [NotMapped]
        public string TrocaDevolucaoMotivoGuid { get; set; }
    }
}
