/*
 * Records one credit or debit entry of a Pessoa at an Estabelecimento, optionally tied to a
 * Movimento or a TrocaDevolucao, and builds display text for its kind, its sign and its origin.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Seguranca;
    using ViewModels;
    using Enumerador.dbo;
    using Models.Movimentacao;

    public class PessoaCredito
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public long PessoaID { get; set; }
        public decimal Valor { get; set; }
        public byte Tipo { get; set; }
        public string Hash { get; set; }
        public string Descricao { get; set; }
        public long? MovimentoID { get; set; }
        public long? ContaID { get; set; }
        public int? TrocaDevolucaoID { get; set; }
        public bool Sincronizado { get; set; }

        /// <summary>
        /// Pessoa is not virtual, unlike the other navigations, so an EF proxy cannot lazy-load it;
        /// it is filled only when loaded with the query or explicitly.
        /// </summary>
        public Pessoa Pessoa { get; set; }
        public virtual Movimento Movimento { get; set; }
        public virtual TrocaDevolucao TrocaDevolucao { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get { return Enumerador.GenericEnum<PessoaCreditoTipo>.GetDescription(Tipo); }
        }

        [NotMapped]
        public string TipoSinal
        {
            get 
			{
				// Only PessoaCreditoTipo.Somar reads as Crédito; every other Tipo reads as Débito.
				if (Tipo == (byte)PessoaCreditoTipo.Somar)
                {
                    return "Crédito";
                }
                return "Débito";				
			}
        }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
        }

        [NotMapped]
        public string DescricaoObservacao
        {
            get
            {
                // A null Descricao concatenates as empty, so the result can be just the suffix.
                string result = Descricao;
                // Each link needs both its ID and its loaded navigation. The Movimento branch wins
                // when both links exist, and with neither, Descricao is returned alone.
                if (MovimentoID != null && Movimento != null)
                {
                    result += " Mov. Código: " + Movimento.Codigo + " Emissão: " + Movimento.EmissaoFormatado;
                }
                else if (TrocaDevolucaoID != null && TrocaDevolucao != null)
                {
                    result += " Troca/Dev. Emissão: " + TrocaDevolucao.EmissaoFormatado;
                }
                return result;
            }
        }
    }
}
