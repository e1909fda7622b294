using System.Data.Entity;
using System.Data.Entity.Spatial;
using System.Data.Entity.ModelConfiguration.Conventions;
using System;
using Enumerador;
using Enumerador.Seguranca;
using Models.dbo;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ChequeHistorico") ]
	public class ChequeHistorico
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


        /// <summary>
        /// Each row records one status change of a cheque, so one cheque can have many history
        /// rows.
        /// </summary>
        public System.Int64 ChequeID { get; set; }


        /// <summary>
        /// 0 Cheque Emitidoo
        ///1 Cheque Lançado no Financeiro
        ///2 Cheque Entregue a Outra Instituição
        ///3 Cheque Devolvido
        ///4 Cheque Ressarcido
        /// </summary>
        public System.Byte Situacao { get; set; }


        public string Descricao { get; set; }


        public long UsuarioID { get; set; }


        #region [ Rotina de Navegação - Relacionamento com as tabelas ]
        /// <summary>
        /// Data is a mapped column even though it sits inside the navigation region.
        /// </summary>
        public System.DateTime Data { get; set; }


        /// <summary>
        /// UsuarioID links to a Pessoa record, not a separate user table.
        /// </summary>
        public virtual Pessoa Usuario { get; set; }


        public virtual Cheque Cheque { get; set; }
        #endregion

        #region Informações Complementares
        /// <summary>
        /// NotMapped, so it is never read from or written to the table and holds only a value set
        /// at runtime.
        /// </summary>
        [NotMapped]
        public int? ContaFinanceiraID { get; set; }
        #endregion
    }
}
