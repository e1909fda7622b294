/*
 * Entity mapped to Cervejaria.ControleBarril: one record for an Item with two situation bytes,
 * several dates, lot and observation text, and optional links to a PatrimonioAmbiente, a second
 * Item and a Pessoa. Several NotMapped properties carry extra values alongside the row.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Cervejaria;
using Models.Movimentacao;

namespace Models.Cervejaria
{
    [Table("Cervejaria.ControleBarril")]
    public class ControleBarril
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long ItemID { get; set; }
        public byte Situacao { get; set; }
        public byte SituacaoDestino { get; set; }
        public string Observacao { get; set; }
        public Nullable<int> PatrimonioAmbienteID { get; set; }
        public System.DateTime Data { get; set; }
        public Nullable<System.DateTime> DataRecolhido { get; set; }
        public Nullable<System.DateTime> DataRetorno { get; set; }
        public Nullable<System.DateTime> DataValidade { get; set; }
        public Nullable<long> ProdutoID { get; set; }
        public Nullable<long> PessoaID { get; set; }
        public string Lote { get; set; }
        /// <summary>
        /// Item and Produto both point at the Item type. ItemID is required while ProdutoID is
        /// nullable, so Produto may be null.
        /// </summary>
        public virtual Item Item { get; set; }
        public virtual Models.Patrimonio.PatrimonioAmbiente PatrimonioAmbiente { get; set; }
        public virtual Item Produto { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }

        /// <summary>
        /// These NotMapped strings, together with IDs and Localizacao, are neither read from nor
        /// written to the table, and they stay unset after loading unless code fills them.
        /// </summary>
        [NotMapped]
        public string DataHora { get; set; }
        [NotMapped]
        public string DataRecolhidoHora { get; set; }
        [NotMapped]
        public string DataRetornoHora { get; set; }
        [NotMapped]
        public string DataValidadeHora { get; set; }
        [NotMapped]
        public string IDs { get; set; }
        /// <summary>
        /// Computed on each read from the Situacao byte through GenericEnum&lt;BarrilSituacao&gt;;
        /// SituacaoDestino has no matching name property.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get { return Enumerador.GenericEnum<BarrilSituacao>.GetDescription(Situacao); } }
        [NotMapped]
        public Byte Localizacao {get;set;}
    }
}
