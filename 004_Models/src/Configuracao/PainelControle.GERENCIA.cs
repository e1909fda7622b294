/*
 * Maps the management settings row of a control panel, sharing the PainelControle's ID. It holds
 * optional chart-of-account and workflow references plus two temporary licence limits.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
	[Table("Configuracao.PainelControleGerencia")]
	public class PainelControleGerencia
	{
		/// <summary>
		/// Not generated by the database, so the caller must set ID to an existing PainelControle
		/// ID, because the navigation below uses it as the foreign key.
		/// </summary>
		[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Int32 ID { get; set; }

		public Guid GUID { get; set; }

		public DateTime Inclusao { get; set; }

		public DateTime Edicao { get; set; }

		public Int64? MensalidadePlanoContaID { get; set; }
		/// <summary>
		/// Byte limits both licence values to 0–255.
		/// </summary>
		public Byte LicencaTemporariaQuantidade { get; set; }
		public Byte LicencaTemporariaDias { get; set; }
		public Int64? FluxoTrabalhoOcorrenciaID { get; set; }
		public Int64? FluxoTrabalhoLeadID { get; set; }
		public Int64? FluxoTrabalhoLeadPessoaDefaultID { get; set; }
		public Int64? LeadColaboradorUltimoID { get; set; }
		public Int64? LicencaPlanoContaID { get; set; }

		#region Foreign Keys

		[ForeignKey("ID")]
		public virtual PainelControle PainelControle { get; set; }

		#endregion

		#region Construtores
		public PainelControleGerencia() { }
		#endregion
	}
}
