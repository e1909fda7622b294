/*
 * Maps manufacturing settings to one row per control panel, sharing the PainelControle's ID. Three
 * nullable chart-of-account IDs each back a PlanoConta navigation, with an unmapped name string
 * beside each for display. Production-order options are stored as bytes and booleans, each
 * labelled through a Display description, and two formatted properties convert Inclusao and Edicao
 * to and from pt-BR text.
 */
using Enumerador.Manufatura;
using Enumerador.Seguranca;
using Models.Financeiro;

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
	[Table("Configuracao.PainelControleManufatura")]
	public class PainelControleManufatura
	{
		/// <summary>
		/// The caller assigns ID, not the database. It must match an existing PainelControle ID,
		/// since the PainelControle navigation uses it as the foreign key.
		/// </summary>
		[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Int32 ID { get; set; }

		public Guid GUID { get; set; }

		public DateTime Inclusao { get; set; }

		public DateTime Edicao { get; set; }

		public Int64? PlanoContaPerdaRecursoID { get; set; }

		/// <summary>
		/// Not stored, so it stays null unless code fills it, for example from the linked
		/// PlanoConta; the two other Nome properties behave the same way.
		/// </summary>
		[NotMapped, Display(Description = "Manufatura - Plano Conta (Perda - Recurso)")]
		public String PlanoContaPerdaRecursoNome { get; set; }

		public Int64? PlanoContaPerdaMateriaPrimaID { get; set; }

		[NotMapped, Display(Description = "Manufatura - Plano Conta (Perda - Matéria Prima)")]
		public String PlanoContaPerdaMateriaPrimaNome { get; set; }

		public Int64? PlanoContaGanhoMateriaPrimaID { get; set; }

		[NotMapped, Display(Description = "Manufatura - Plano Conta (Ganho - Matéria Prima)")]
		public String PlanoContaGanhoMateriaPrimaNome { get; set; }

		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Iniciar O.P em Produção")]
		public Boolean IniciarEmProducao { get; set; }

		/// <summary>
		/// The attribute pairs this raw byte with the OrdemProducaoModelo enum type; LoteModelo
		/// below is paired with OrdemProducaoLote in the same way.
		/// </summary>
		[SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(OrdemProducaoModelo)), Display(Description = "Manufatura - Modelo")]
		public Byte Modelo { get; set; }

		[SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(OrdemProducaoLote)), Display(Description = "Manufatura - Lote Modelo")]
		public Byte LoteModelo { get; set; }

		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Selecionar lote na venda web")]
		public Boolean SelecionarLoteEmVendaWeb { get; set; }

		/// <summary>
		/// Byte, so the decimal-place count ranges from 0 to 255.
		/// </summary>
		[Display(Description = "Manufatura - Qtde. casas decimais")]
		public Byte CasaDecimalQdeOrdemProducao { get; set; }

		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Não mostrar receita")]
		public Boolean NaoMostrarReceitaTelaProducao { get; set; }

		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Alterar setor de entrada na O.P")]
		public Boolean AlterarSetorEntrada { get; set; }

		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Alterar setor de saída na O.P")]
		public Boolean AlterarSetorSaida { get; set; }
		
		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Editar O.P após iniciar")]
		public Boolean EditarAposIniciar { get; set; }

		/// <summary>
		/// Nullable, unlike the other flags, so a row can hold null, which is neither true nor
		/// false.
		/// </summary>
		[SkipTracking(AuditoriaCampoTipo.Nunca), Display(Description = "Manufatura - Visualizar modo de preparo na O.P")]
		public Boolean? VisualizarModoPreparoNaOP { get; set; }

		#region Foreign Keys

		[ForeignKey("ID")]
		public virtual PainelControle PainelControle { get; set; }

		/// <summary>
		/// A null PlanoContaPerdaRecursoID leaves this navigation null; the same holds for the two
		/// accounts below.
		/// </summary>
		[ForeignKey("PlanoContaPerdaRecursoID")]
		public virtual PlanoConta PlanoContaPerdaRecurso { get; set; }

		[ForeignKey("PlanoContaPerdaMateriaPrimaID")]
		public virtual PlanoConta PlanoContaPerdaMateriaPrima { get; set; }

		[ForeignKey("PlanoContaGanhoMateriaPrimaID")]
		public virtual PlanoConta PlanoContaGanhoMateriaPrima { get; set; }

		#endregion

		#region Camada de Negócio

		/// <summary>
		/// Not stored. The getter uses the current culture's date and time separators, and the
		/// setter always parses pt-BR text, day before month. Null input gives DateTime.MinValue,
		/// and unparsable text throws FormatException.
		/// </summary>
		[NotMapped]
		public String InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

		[NotMapped]
		public String EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

		#endregion

		#region Construtores
		public PainelControleManufatura() { }
		#endregion
	}
}
