/*
 * Maps time-clock settings to one row per control panel, sharing the PainelControle's ID. It holds
 * byte options and optional settings for sending clocked punches, plus unmapped properties that
 * convert Inclusao and Edicao to and from text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
	[Table("Configuracao.PainelControlePonto")]
	public class PainelControlePonto
	{
		/// <summary>
		/// The caller sets ID; it also serves as the foreign key to PainelControle.
		/// </summary>
		[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Int32 ID { get; set; }

		public Guid GUID { get; set; }

		public DateTime Inclusao { get; set; }

		public DateTime Edicao { get; set; }

		public Byte Modelo { get; set; }
		public Byte Solicitar { get; set; }
		/// <summary>
		/// Nullable, so null is distinct from false; EnviarPontoBatidoTipo may also be null.
		/// </summary>
		public Boolean? EnviarPontoBatido { get; set; }
		public Byte? EnviarPontoBatidoTipo { get; set; }
		public String EnviarPontoBatidoDescricao { get; set; }

		#region Foreign Keys

		[ForeignKey("ID")]
		public virtual PainelControle PainelControle { get; set; }

		#endregion

		#region Camada de Negócio

		/// <summary>
		/// Fixed dd/MM/yyyy HH:mm:ss output; input is parsed as pt-BR (day first) whatever the culture.
		/// </summary>
		[NotMapped]
		public String InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

		/// <summary>
		/// Converts the same way as InclusaoFormatado: null input yields DateTime.MinValue and
		/// unparsable text throws FormatException.
		/// </summary>
		[NotMapped]
		public String EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

		#endregion

		#region Construtores
		public PainelControlePonto() { }
		#endregion
	}
}
