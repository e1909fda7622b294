using Enumerador;
using Enumerador.Financeiro;
using Enumerador.Pdv;
using Models.Configuracao;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Models.dbo;
using Models.Financeiro;

namespace Models.Movimentacao
{
    /// <summary>
    /// A cash register session on a point-of-sale terminal, holding one CaixaValor per payment
    /// method.
    /// </summary>
    [Table("Movimentacao.Caixa")]
    public class Caixa
    {
        /// <summary>
        /// Collections start empty so callers can add history and values before the entity is
        /// loaded or saved.
        /// </summary>
        public Caixa()
        {
            this.CaixaHistorico = new HashSet<CaixaHistorico>();
            this.CaixaValor = new HashSet<CaixaValor>();
        }

        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Int64? EstabelecimentoID { get; set; }
        public Byte Situacao { get; set; } = 0;
        public int FrenteCaixaID { get; set; }
        public int ContaFinanceiraID { get; set; }
        /// <summary>
        /// Optional destination account; ValorTransferido starts at zero.
        /// </summary>
        public int? ContaFinanceiroDestinoID { get; set; }
        public Int64 PessoaID { get; set; }
        public Int64? ResponsavelID { get; set; }
        public string Observacao { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// Date and time of day are kept in separate columns; Inicio plus InicioHora make the
        /// opening moment.
        /// </summary>
        public TimeSpan InicioHora { get; set; }
        public DateTime? Conclusao { get; set; }
        public TimeSpan? ConclusaoHora { get; set; }
        public decimal ValorTransferido { get; set; } = 0;
        //Os campos abaixos são referentes a Sincronização de dados
        public Byte SincronizacaoStatus { get; set; } = 0;
        public Byte SincronizacaoFecharStatus { get; set; } = 0;
        public Byte SincronizacaoTipo { get; set; } = 0;
        public Int64? SincronizacaoID { get; set; }
        public string Versao { get; set; }
        public int? DispositivoID { get; set; }
        /// <summary>
        /// RecalcularCaixa and CaixaRecalculado both start false.
        /// </summary>
        public bool RecalcularCaixa { get; set; } = false;
        public bool CaixaRecalculado { get; set; } = false;

        //Relacionamento
        public virtual Models.Configuracao.Dispositivo Dispositivo { get; set; }
        public virtual FrenteCaixa FrenteCaixa { get; set; }
        public virtual Models.Financeiro.ContaFinanceira ContaFinanceira { get; set; }
        public virtual Models.Financeiro.ContaFinanceira ContaFinanceiroDestino { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        /// <summary>
        /// Responsavel and Pessoa share the Pessoa type, so Responsavel names its foreign key
        /// explicitly.
        /// </summary>
        [ForeignKey("ResponsavelID")]
        public virtual Models.dbo.Pessoa Responsavel { get; set; }

        public virtual ICollection<CaixaHistorico> CaixaHistorico { get; set; }
        public virtual ICollection<CaixaValor> CaixaValor { get; set; }

        //Não Mapeados
        [NotMapped]
        public string SituacaoNome => GenericEnum<Enumerador.Financeiro.ConferenciaCaixaSituacao>.GetDescription(this.Situacao);
        [NotMapped]
        public string SincronizacaoTipoNome => GenericEnum<Enumerador.Pdv.SincronizaTipo>.GetDescription(this.SincronizacaoTipo);
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        [NotMapped]
        public string FrenteCaixaGUID { get; set; }
        [NotMapped]
        public string ContaFinanceiraGUID { get; set; }
        [NotMapped]
        public string ContaFinanceiroDestinoGUID { get; set; }
        [NotMapped]
        public string PessoaGUID { get; set; }
        [NotMapped]
        public string ResponsavelGUID { get; set; }
        [NotMapped]
        public string DataInicio { get; set; }
        [NotMapped]
        public string DataConclusao { get; set; }
        /// <summary>
        /// Short session code: the first 6 hex digits of the GUID with dashes removed, in upper
        /// case. For a GUID starting "1a2b3c4d-..." this gives "1A2B3C".
        /// </summary>
        [NotMapped]
        public string Sessao => GUID.ToString().Replace("-", "").Substring(0, 6).ToUpper();      
        /// <summary>
        /// InicioHora is formatted with escaped colons, so 08:05 shows as "08:05"; the date part
        /// follows the current culture.
        /// </summary>
        [NotMapped]
        public string DataInicioFormatado => this.Inicio.ToShortDateString() + " " + this.InicioHora.ToString(@"hh\:mm");
        /// <summary>
        /// Flags that exist only in memory and are never persisted.
        /// </summary>
        [NotMapped]
        public bool CaixaAutomatico { get; set; } = false;
        [NotMapped]
        public bool CaixaFechamentoManual { get; set; } = false;
    }
}
