/*
 * Describes a report through NomeArquivo, RetornoInnerJoin1/2 and RetornoWhere1/2 strings, plus a
 * list of Nome/Valor parameters.
 */
using System.Collections.Generic;

namespace ViewModels.Configuracao{
	public class RelatorioViewModel
	{
		public string NomeArquivo { get; set; }		
		public string RetornoInnerJoin1 { get; set; }
		public string RetornoInnerJoin2 { get; set; }				
		public string RetornoWhere1 { get; set; }
		public string RetornoWhere2 { get; set; }
		public List<RelatorioParametrosViewModel> Parametros { get; set; }

		/// <summary>
		/// Starting Parametros as an empty list lets callers Add without a null check.
		/// </summary>
		public RelatorioViewModel()
		{
			Parametros = new List<RelatorioParametrosViewModel>();
		}
	}

	public class RelatorioParametrosViewModel
	{
		public string Nome { get; set; }
		public string Valor { get; set; }
	}
}
