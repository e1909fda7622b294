/*
 * Carries the search filters for an account listing: status, operation type, which date to filter
 * on and a start and end for that date, company and establishment, person code and name, payment
 * form, account plan, and short document, NSU and identifier texts. Payment form, account plan and
 * establishment each have a single id and a list of ids, so one field or many can be picked.
 */
using Enumerador.Financeiro;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Financeiro
{
	public class ContaViewFiltroModel
	{
		[Display(Name = "Status")]
		public byte Status { get; set; }

		[Display(Name = "Operação"), Required(ErrorMessage = "Informe o campo :name")]
		public byte Tipo { get; set; }

		[Display(Name = "Data")]
		public byte TipoData { get; set; }

		/// <summary>
		/// Inicio and Fim share the label "Período", so both show as the two ends of one range.
		/// </summary>
		[Display(Name = "Período")]
		public DateTime Inicio { get; set; }
		[Display(Name = "Período")]
		public DateTime Fim { get; set; }

		[Display(Name = "Empresa"), Required(ErrorMessage = "Informe o campo :name")]
		public int EmpresaId { get; set; }

		[Display(Name = "Estabelecimento"), Required(ErrorMessage = "Informe o campo :name")]
		public long EstabelecimentoId { get; set; }

		[Display(Name = "Código")]
		public string PessoaCodigo { get; set; }

		[Display(Name = "Nome")]
		public string PessoaNome { get; set; }

		[Display(Name = "Forma de Pagamento")]
		public int FormaPagamentoId { get; set; }

		[Display(Name = "Formas de Pagamento")]
		public List<int> FormaPagamentoIds { get; set; }

		[Display(Name = "Plano de Conta")]
		public int PlanoContaId { get; set; }

		[Display(Name = "Plano de Contas")]
		public List<int> PlanoContaIds { get; set; }

		[Display(Name = "Estabelecimentos")]
		public List<long> EstabelecimentoIds { get; set; }

		/// <summary>
		/// These limits cap Documento, NSU and Identificador at 15, 20 and 6 characters; the 6
		/// matches the six-character Identificador that ContaViewModel cuts from its GUID.
		/// </summary>
		[MaxLength(15)]
		public string Documento { get; set; }
		[MaxLength(20)]
		public string NSU { get; set; }
		[MaxLength(6)]
		public string Identificador { get; set; }
	}
}
