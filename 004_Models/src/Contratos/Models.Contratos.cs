/*
 * Entity Framework entity classes for contracts. Contrato is the root row in the Contrato.Contrato
 * table and holds collections of child rows. ContratoAditivos, ContratoAnexo and
 * ContratoFinanceiroParcela each point back to a contract through ContratoID and a Contrato
 * navigation. The classes only carry data. The one computed member is Contrato.NomeFormatado,
 * which is kept out of the table by NotMapped and builds a label from the loaded Pessoa and the
 * start and end dates.
 */
using Enumerador;
using Enumerador.Financeiro;
using Models.dbo;
using Models.Financeiro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Conta = Models.Financeiro.Conta;

namespace Models.Contratos
{
    [TrackChanges("Contrato", "Contratos/Contrato")]
    [Table("Contrato.Contrato")]
    public class Contrato
    {
        /// <summary>
        /// Every child collection starts as an empty HashSet. Code can then add children to a new
        /// contract, or enumerate them, without first checking for null.
        /// </summary>
        public Contrato()
        {
            ContratoAnexo = new HashSet<ContratoAnexo>();
            ContratoHistorico = new HashSet<ContratoHistorico>();
            ContratoServico = new HashSet<ContratoServico>();
            ContratoSocio = new HashSet<ContratoSocio>();
            ContratoAditivos = new HashSet<ContratoAditivos>();
            ContratoFinanceiroParcela = new HashSet<ContratoFinanceiroParcela>();
            ContratoProduto = new HashSet<ContratoProduto>();
            Conta = new HashSet<Conta>();
        }

        /// <summary>
        /// Key marks ID as the primary key. Child rows refer to this value through their ContratoID
        /// column.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string Numero { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// A null Fim means the contract has no end date, and NomeFormatado then prints "Sem
        /// Conclusão" instead of a date.
        /// </summary>
        public DateTime? Fim { get; set; }
        public string Responsavel { get; set; }
        public byte Status { get; set; }
        public byte Tipo { get; set; }
        public long ContratoSituacaoID { get; set; }
        public long PessoaID { get; set; }
        public string Observacao { get; set; }
        public byte? TipoFormaPagamento { get; set; }
        public byte? TipoOcorrencia { get; set; }
        public int? DescontoEncargoID { get; set; }
        public long? PlanoContaID { get; set; }
        public long? CentroResultadoID { get; set; }
        /// <summary>
        /// Parcelas is a byte, so the stored count can only range from 0 to 255.
        /// </summary>
        public byte Parcelas { get; set; }
        public DateTime? VencimentoInicial { get; set; }

        /// <summary>
        /// TotalContrato is non-nullable and defaults to zero. The other totals below are nullable,
        /// so a missing value is stored as null rather than zero.
        /// </summary>
        [Display(Description = "Total Contrato")]
        public decimal TotalContrato { get; set; }

        [Display(Description = "Total Adesão")]
        public decimal? TotalAdesao { get; set; }
        
        [Display(Description = "Total Aditivos Proventos")]
        public decimal? TotalAditivosProventos { get; set; }

        [Display(Description = "Total Aditivos Descontos")]
        public decimal? TotalAditivosDescontos { get; set; }
        public bool? Cancelado { get; set; }
        public string CanceladoMotivo { get; set; }
        public DateTime? CancelamentoData { get; set; }
        public DateTime? UltimoReajuste { get; set; }
        public DateTime? ProximoReajuste { get; set; }
        public bool? GerarFinanceiro { get; set; }
        public long? ContratoGrupoID { get; set; }
        public long? EmpresaSocioID { get; set; }

        /// <summary>
        /// This property uses DisplayName, which sets a display name, while the totals above set a
        /// Description through Display.
        /// </summary>
        [DisplayName("Total Produto")]
        public decimal? TotalProduto { get; set; }
        public bool? Proposta { get; set; }
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        /// <summary>
        /// Two navigations target Pessoa. Entity Framework's naming convention pairs EmpresaSocio
        /// with EmpresaSocioID and Pessoa with PessoaID, which is why both key properties keep
        /// those exact names.
        /// </summary>
        public virtual Pessoa EmpresaSocio { get; set; }
        public virtual ContratoGrupo ContratoGrupo { get; set; }
        public virtual ContratoSituacao ContratoSituacao { get; set; }
        /// <summary>
        /// The virtual collections let Entity Framework substitute proxies that load related rows
        /// on first access when lazy loading is enabled.
        /// </summary>
        public virtual ICollection<ContratoServico> ContratoServico { get; set; }
        public virtual ICollection<ContratoAnexo> ContratoAnexo { get; set; }
        public virtual ICollection<ContratoHistorico> ContratoHistorico { get; set; }
        public virtual ICollection<ContratoSocio> ContratoSocio { get; set; }
        public virtual ICollection<ContratoFinanceiroParcela> ContratoFinanceiroParcela { get; set; }
        public virtual ICollection<ContratoAditivos> ContratoAditivos { get; set; }
        public virtual ICollection<ContratoProduto> ContratoProduto { get; set; }
        public virtual ICollection<Conta> Conta { get; set; }

        /// <summary>
        /// NotMapped keeps this read-only label out of the table, so it is rebuilt on every read
        /// and cannot be filtered in a database query.
        /// </summary>
        [NotMapped]
        public string NomeFormatado 
        { 
            get
            {
                // The closing parenthesis is part of dataFim. For a contract with an end date the
                // label reads "Nome (inicio a fim )"; without one it reads "Nome (inicio a  Sem
                // Conclusão)".
                var dataFim = Fim.HasValue ?    Fim.Value.ToShortDateString() + " )" : " Sem Conclusão)";
                // Pessoa must be loaded, because a null Pessoa throws here. Dates follow the
                // current culture's short date format.
                return Pessoa.Nome + " (" + Inicio.ToShortDateString() + " a " + dataFim;
            } 
        }

    }

    [TrackChanges("ContratoAditivos", "Contratos/ContratoAnexo")]
    [Table("Contrato.ContratoAditivos")]
    public class ContratoAditivos
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoID { get; set; }
        public byte Tipo { get; set; }
        public decimal Valor { get; set; }
        public string Observacao { get; set; }
        public virtual Contrato Contrato { get; set; }
    }

    [TrackChanges("Contrato- Anexo", "Contratos/ContratoAnexo")]
    [Table("Contrato.ContratoAnexo")]
    public class ContratoAnexo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoID { get; set; }
        public string Nome { get; set; }
        public string Caminho { get; set; }
        public virtual Contrato Contrato { get; set; }
    }

    /// <summary>
    /// Unlike the other contract classes, this one carries no TrackChanges attribute.
    /// </summary>
    [Table("Contrato.ContratoFinanceiroParcela")]
    public class ContratoFinanceiroParcela
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoID { get; set; }
        /// <summary>
        /// ContaID is nullable, so a parcel can exist before or without a linked Conta row.
        /// </summary>
        public long? ContaID { get; set; }
        public byte TipoPagamento { get; set; }
        public DateTime Vencimento { get; set; }
        /// <summary>
        /// Parcela and Parcelas are both bytes, each limited to the 0 to 255 range.
        /// </summary>
        public byte Parcela { get; set; }
        public byte Parcelas { get; set; }
        public decimal Valor { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        /// <summary>
        /// Total is stored as its own column. Nothing in this class derives it from Valor, Desconto
        /// or Acrescimo.
        /// </summary>
        public decimal Total { get; set; }
        public long? PlanoContaID { get; set; }
        public long? CentroResultadoID { get; set; }
        public decimal Comissao { get; set; }

        public virtual Contrato Contrato { get; set; }
        public virtual Conta Conta { get; set; }
        public virtual PlanoConta PlanoConta { get; set; }
        public virtual CentroResultado CentroResultado { get; set; }

        /// <summary>
        /// FormaPagamentoID is NotMapped, so any value set here is lost when the row is saved and
        /// reloaded.
        /// </summary>
        [NotMapped] public int FormaPagamentoID { get; set; }
    }
}
