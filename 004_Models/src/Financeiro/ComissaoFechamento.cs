/*
 * Maps a row of the Financeiro.ComissaoFechamento table: a period from Inicio to Fim for one
 * establishment, with byte codes Tipo, Situacao and Por and a collection of
 * ComissaoFechamentoPessoa rows. Read-only [NotMapped] properties turn the dates into short date
 * strings and the byte codes into text through GenericEnum. Four settable [NotMapped] properties
 * carry values with the object but have no column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro.Comissao;
using Models.dbo;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoFechamento")]
    public class ComissaoFechamento
    {
        /// <summary>
        /// Starts the child collection as an empty HashSet, so rows can be added to a new instance
        /// with no null check. A later set can still replace it.
        /// </summary>
        public ComissaoFechamento()
        {
            this.ComissaoFechamentoPessoa = new HashSet<ComissaoFechamentoPessoa>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// The three codes are stored as raw bytes. TipoNome, SituacaoNome and PorNome read them
        /// back as descriptions of ComissaoFechamentoTipo, ComissaoFechamentoSituacao and
        /// ComissaoFechamentoPor.
        /// </summary>
        public byte Tipo { get; set; }
        public byte Situacao { get; set; }
        public byte Por { get; set; }

        public System.DateTime Inicio { get; set; }
        public System.DateTime Fim { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<ComissaoFechamentoPessoa> ComissaoFechamentoPessoa { get; set; }

        [NotMapped]
        public string InicioFormatado
        {
            get
            {
                // ToShortDateString uses the current thread culture and drops the time part, so
                // the same Inicio can render differently from one culture to another.
                return this.Inicio.ToShortDateString();
            }
        }

        [NotMapped]
        public string FimFormatado
        {
            get
            {
                return this.Fim.ToShortDateString();
            }
        }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                return GenericEnum<ComissaoFechamentoTipo>.GetDescription(this.Tipo);
            }
        }


        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<ComissaoFechamentoSituacao>.GetDescription(this.Situacao);
            }
        }

        [NotMapped]
        public string PorNome
        {
            get
            {
                return GenericEnum<ComissaoFechamentoPor>.GetDescription(this.Por);
            }
        }

        /// <summary>
        /// These four have setters but no column, so their values do not survive a reload of the
        /// row from the table.
        /// </summary>
        [NotMapped]
        public bool GerarFinanceiro { get; set; }
        [NotMapped]
        public int PlanoContaID { get; set; }
        [NotMapped]
        public long? CentroResultadoID { get; set; }
        [NotMapped]
        public System.DateTime Vencimento { get; set; }

    }
}
