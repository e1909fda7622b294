/*
 * Flat record for one payment line with no logic of its own. It holds dates, text identifiers,
 * installment bytes, money amounts, the person the line belongs to and an account-found flag, all
 * set and read elsewhere.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraArquivoViewModel
    {
        public string NumeroTitulo { get; set; }

        public DateTime DataCredito { get; set; }

        public string Loja { get; set; }

        public string Rede { get; set; }

        public string Bandeira { get; set; } 

        public DateTime DataVenda { get; set; }

        public DateTime DataPrevista { get; set; }
        
        public string NSU { get; set; }

        public string Autorizacao { get; set; }

        public string NumeroCartao { get; set; }

        /// <summary>
        /// Parcela and Plano are bytes, so their values run from 0 to 255.
        /// </summary>
        public byte Parcela { get; set; }

        public byte Plano { get; set; }

        public decimal ValorBruto { get; set; }

        public decimal TaxaADM { get; set; }

        /// <summary>
        /// Stored as given; nothing here computes it from ValorBruto and the fees.
        /// </summary>
        public decimal ValorLiquido { get; set; }

        public decimal TaxaAntecipacao { get; set; }

        public decimal ValorPago { get; set; }

        public decimal ValorAcrescimo { get; set; }

        /// <summary>
        /// The percentage fields are separate from the amounts TaxaADM and TaxaAntecipacao, and no
        /// rule here ties them together.
        /// </summary>
        public decimal TaxaADMPercentual { get; set; }

        public decimal TaxaAntecipacaoPercentual { get; set; }

        public decimal ValorAjuste { get; set; }

        public string Situacao { get; set; }

        public string Natureza { get; set; }

        public string PessoaNome { get; set; }

        public string PessoaCodigoIntegracao { get; set; }

        public string PessoaDocumento { get; set; }

        public string Observacao { get; set; }

        public bool AchouConta { get; set; }
    }
}
