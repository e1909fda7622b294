/*
 * Maps a standalone receipt row of the Financeiro.ReciboAvulso table through Entity Framework. The
 * row holds an issue date, a number, a payee name, an amount and a free-text reference, with keys
 * tying it to a company, an establishment and optionally a person. The class carries TrackChanges
 * with a label and a route, and SkipTracking marks some of its fields apart for that attribute's
 * handling.
 */
using System.Data.Entity;
using System.Data.Entity.Spatial;
using System.Data.Entity.ModelConfiguration.Conventions;
using System;
using Models;
using Models.dbo;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;

namespace Models.Financeiro
{
    [Table("Financeiro.ReciboAvulso"), TrackChanges("Recibo Avulso", "/Financeiro/ReciboAvulso")]
	public class ReciboAvulso    
	{
        [Key ] 
        public long ID { get; set; }


        /// <summary>
        /// Nosso identificador único global
        /// </summary>  
        public System.Guid GUID { get; set; }


        /// <summary>
        /// Data de Inclusão
        /// </summary>  
        public System.DateTime Inclusao { get; set; }


        /// <summary>
        /// Data última alteração
        /// </summary>  
        public System.DateTime Edicao { get; set; }


        [SkipTracking()]
        public System.Int32 EmpresaID { get; set; }


        [SkipTracking()]
        public System.Int64 EstabelecimentoID { get; set; }


        /// <summary>
        /// Data Emissão
        /// </summary>
        public System.DateTime Data { get; set; }


        [Display(Description = "Número")]
        public string Codigo { get; set; }


        /// <summary>
        /// Nullable, so a receipt can be saved without a linked person; PessoaNome stores the payee
        /// name as its own text column.
        /// </summary>
        [SkipTracking()]
        public System.Int64? PessoaID { get; set; } // PessoaID


        /// <summary>
        /// Nome do Recibo
        /// </summary>
        [Display(Description = "Recebemos")]
        public string PessoaNome { get; set; }


        [SkipTracking(AuditoriaCampoTipo.SincronizacaoCPF_CNPJ)]
        public decimal Valor { get; set; }


        public string Referente { get; set; }


        #region [ Rotina de Navegação - Relacionamento com as tabelas filhas ]
        public virtual Empresa Empresa { get; set; } 

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Navigation for PessoaID; Entity Framework leaves it null when PessoaID is null.
        /// </summary>
        public virtual Pessoa Pessoa { get; set; } 
        #endregion
    }
}
