/*
 * Three Entity Framework entities record events on an asset Item: a deactivation with a reason
 * code, a reactivation, and a transfer, each mapped to its own table in the Patrimonio schema. All
 * three share a GUID, Inclusao and Edicao stamps, an EmpresaID, an event Data and a Hora string
 * that is not stored. Reactivation and transfer also record where the item ends up, as a
 * Localizacao code plus optional links to an establishment, a person or an ambiente. Both expose
 * the same two display texts derived from those fields.
 */
using Models.dbo;
using Models.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Patrimonio
{
    [Table("Patrimonio.DesativarBem")]
    public class DesativarBem
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public DateTime Data { get; set; }
        public string Observacao { get; set; }
        public Int64 ItemID { get; set; }
        /// <summary>
        /// The reason is stored as a byte. MotivoNome turns it into text by passing it to the
        /// BemDesativarMotivo description lookup.
        /// </summary>
        public byte Motivo { get; set; }
        public virtual Item Item { get; set; }
        /// <summary>
        /// This property is not mapped, so it is never saved or loaded. It stays null until code
        /// sets it on the object.
        /// </summary>
        [NotMapped]
        public string Hora { get; set; }
        [NotMapped]
        public string MotivoNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Patrimonio.BemDesativarMotivo>.GetDescription(this.Motivo);
            }
        }
    }
    [Table("Patrimonio.ReativarBem")]
    public class ReativarBem
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public DateTime Data { get; set; }
        public string Observacao { get; set; }
        public Int64? EstabelecimentoID { get; set; }
        public Int64 ItemID { get; set; }
        public Int64? PessoaID { get; set; }
        public int? PatrimonioAmbienteID { get; set; }
        /// <summary>
        /// The Localizacao code decides which of PessoaID or PatrimonioAmbienteID the detailed text
        /// looks at. Both IDs are nullable, so a row can carry either, neither or both.
        /// </summary>
        public byte Localizacao { get; set; }
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Item Item { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        /// <summary>
        /// The attribute names PatrimonioAmbienteID as the key column explicitly. The other
        /// navigations are matched to their ID properties by name convention.
        /// </summary>
        [ForeignKey("PatrimonioAmbienteID")]
        public virtual PatrimonioAmbiente PatrimonioAmbiente { get; set; }
        [NotMapped]
        public string Hora { get; set; }
        [NotMapped]
        public string LocalizacaoNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Patrimonio.BemLocalizacao>.GetDescription(this.Localizacao);
            }
        }
        [NotMapped]
        public string LocalizacaoNomeDetalhado
        {
            get
            {
                // A Fisico code returns the person's ApelidoOuNome only when Pessoa is loaded. A
                // null navigation, such as one left out of the query, falls through to the next
                // test.
                if (this.Localizacao == (byte)Enumerador.Patrimonio.BemLocalizacao.Fisico && this.Pessoa != null)
                    return this.Pessoa.ApelidoOuNome;
                if (this.Localizacao == (byte)Enumerador.Patrimonio.BemLocalizacao.Ambiente && this.PatrimonioAmbiente != null)
                    return this.PatrimonioAmbiente.Nome;
                // Any other code, or a matching code whose navigation is null, yields an empty
                // string rather than null.
                return "";
            }
        }
    }
    /// <summary>
    /// This entity has the same columns as ReativarBem except Observacao, so a transfer carries no
    /// free-text note.
    /// </summary>
    [Table("Patrimonio.TransferenciaBem")]
    public class TransferenciaBem
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public DateTime Data { get; set; }
        public Int64? EstabelecimentoID { get; set; }
        public Int64 ItemID { get; set; }
        public Int64? PessoaID { get; set; }
        public int? PatrimonioAmbienteID { get; set; }
        public byte Localizacao { get; set; }
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Item Item { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        [ForeignKey("PatrimonioAmbienteID")]
        public virtual PatrimonioAmbiente PatrimonioAmbiente { get; set; }
        [NotMapped]
        public string Hora { get; set; }
        [NotMapped]
        public string LocalizacaoNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Patrimonio.BemLocalizacao>.GetDescription(this.Localizacao);
            }
        }
        [NotMapped]
        public string LocalizacaoNomeDetalhado
        {
            get
            {
                // The same three outcomes apply here as in ReativarBem, decided only by
                // Localizacao and whether the matching navigation is loaded.
                if (this.Localizacao == (byte)Enumerador.Patrimonio.BemLocalizacao.Fisico && this.Pessoa != null)
                    return this.Pessoa.ApelidoOuNome;
                if (this.Localizacao == (byte)Enumerador.Patrimonio.BemLocalizacao.Ambiente && this.PatrimonioAmbiente != null)
                    return this.PatrimonioAmbiente.Nome;
                return "";
            }
        }
    }
}
