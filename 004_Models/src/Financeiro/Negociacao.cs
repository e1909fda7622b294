/*
 * Maps a negotiation for one person: the bills taken in through NegociacaoConta, the new bills set
 * out through NegociacaoNovaConta, and totals, counts, authorization data and the users involved.
 * Conta.Conferir leaves a bill in situation Negociada as it is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.Negociacao")]
    public class Negociacao
    {
        public Negociacao()
        {
            this.NegociacaoConta = new HashSet<NegociacaoConta>();
            this.NegociacaoNovaConta = new HashSet<NegociacaoNovaConta>();
        }

        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Unlike most tables here it has no GUID, Edicao or Status columns.
        /// </summary>
        public DateTime Inclusao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public DateTime? DataAutorizacao { get; set; }
        public int? DescontoEncargoID { get; set; }
        public int FormaPagamentoID { get; set; }
        public string Motivo { get; set; }
        public long PessoaID { get; set; }
        public long? PlanoContaID { get; set; }
        /// <summary>
        /// A byte, so it holds at most 255; it is stored apart from the NegociacaoConta collection
        /// and is not derived from it here.
        /// </summary>
        public byte QtdeContas { get; set; }
        public byte Situacao { get; set; }
        public decimal TotalContas { get; set; }
        public decimal TotalDesconto { get; set; }
        public decimal TotalDevedor { get; set; }
        public string UsuarioAutorizacaoID { get; set; }
        public string UsuarioCriouID { get; set; }
        public bool UtilizarEmissaoDaContaNegociada { get; set; }

        public virtual ICollection<NegociacaoConta> NegociacaoConta { get; set; }
        public virtual ICollection<NegociacaoNovaConta> NegociacaoNovaConta { get; set; }

        [NotMapped]
        public string PessoaNome { get; set; }
        [NotMapped]
        public string PlanoContaNome { get; set; }
    }
}
