/*
 * Defines four delivery-fee entities mapped to Delivery tables: a fee per distance band from De to
 * Ate for an Estabelecimento, a fee per Estabelecimento linked to a set of Bairro rows, the link
 * row joining that fee to each Bairro, and a fee per Empresa keyed by an address and number range.
 * Each fee keeps its amount in Valor; TaxaEntrega reaches its Bairro rows through the
 * TaxaEntregaBairro collection, each pointing back by TaxaEntregaID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Enumerador.Seguranca;

namespace Models.Delivery
{
    [TrackChanges("Taxa de Entrega Distancia", "Delivery/TaxaEntregaDistancia")]
    [Table("Delivery.TaxaEntregaDistancia")]
    public class TaxaEntregaDistancia
    {
        /// <summary>
        /// The constructor is empty, so a new instance starts with every property at its default
        /// and no navigation set.
        /// </summary>
        public TaxaEntregaDistancia()
        {
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking]
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// EstabelecimentoGuid is NotMapped, so it is never stored; it sits beside the stored
        /// EstabelecimentoID, and nothing here keeps the two in step.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        /// <summary>
        /// De and Ate bound the band as decimals; the class sets no unit, no inclusive or exclusive
        /// rule and no check that De is below Ate.
        /// </summary>
        public decimal De { get; set; }
        public decimal Ate { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Valor)]
        public decimal Valor { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }
        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
    }

    [TrackChanges("Taxa de Entrega", "Delivery/TaxaEntrega")]
    [Table("Delivery.TaxaEntrega")]
    public class TaxaEntrega
    {
        /// <summary>
        /// Starting with an empty HashSet lets items be added to a new TaxaEntrega without a null
        /// check; because TaxaEntregaBairro does not override Equals, two separate objects with the
        /// same BairroID are both kept.
        /// </summary>
        public TaxaEntrega()
        {
            this.TaxaEntregaBairro = new HashSet<TaxaEntregaBairro>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking]
        public long EstabelecimentoID { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Valor)]
        public decimal Valor { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }

        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<TaxaEntregaBairro> TaxaEntregaBairro { get; set; }
    }

    /// <summary>
    /// Unlike the other three classes here, TaxaEntregaBairro has no TrackChanges attribute.
    /// </summary>
    [Table("Delivery.TaxaEntregaBairro")]
    public class TaxaEntregaBairro
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long TaxaEntregaID { get; set; }
        public long BairroID { get; set; }

        public virtual TaxaEntrega TaxaEntrega { get; set; }
        public virtual dbo.Bairro Bairro { get; set; }
    }

    [TrackChanges("Taxa de Entrega Diferenciada", "Delivery/TaxaEntregaDiferenciada")]
    [Table("Delivery.TaxaEntregaDiferenciada")]
    public class TaxaEntregaDiferenciada
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// TaxaEntregaDiferenciada identifies its area by address text and a number range, not by
        /// Estabelecimento or dbo.Bairro; its Bairro is a free string.
        /// </summary>
        public string CEP { get; set; }
        public string Logradouro { get; set; }
        /// <summary>
        /// NumeroInicio and NumeroFim are short, so numbers above 32767 cannot be stored.
        /// </summary>
        public short NumeroInicio { get; set; }
        public short NumeroFim { get; set; }
        public string Complemento { get; set; }
        public string Referencia { get; set; }
        public string Bairro { get; set; }
        /// <summary>
        /// MunicipioID is int?, so a row may have no Municipio.
        /// </summary>
        public int? MunicipioID { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Valor)]
        public decimal Valor { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }
        public virtual dbo.Municipio Municipio { get; set; }
    }
}
