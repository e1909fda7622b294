using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Financeiro
{
    /// <summary>
    /// Maps to the PlanoContaResultado table in the Financeiro schema. Tipo uses a byte code for
    /// entry or exit, and Valor is stored as a decimal.
    /// </summary>
    [Table("Financeiro.PlanoContaResultado")]
	public class PlanoContaResultado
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


        public System.DateTime Emissao { get; set; }


        public System.Int32 EmpresaID { get; set; }


        public System.Int64 EstabelecimentoID { get; set; }


        /// <summary>
        /// Entrada ou Saída
        /// </summary>
        public System.Byte Tipo { get; set; }


        public System.Int64 PlanoContaID { get; set; }


        public System.Decimal Valor { get; set; }


        /// <summary>
        /// AcertoAjusteID and OrdemProducaoID are nullable, so an entry may link to either, both or
        /// neither of these sources.
        /// </summary>
        public System.Int64? AcertoAjusteID { get; set; }


        public System.Int32? OrdemProducaoID { get; set; }

        /// <summary>
        /// Codes for Tipo: 0 is an entry, the others are outgoing results.
        /// </summary>
        public enum Tipos
        {
            Despesa = 1,
            Custo = 2,
            CustoIndustria = 3
        }
    }
}
