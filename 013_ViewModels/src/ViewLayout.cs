/*
 * Layout data for a page shell: the current module id and lists of establishments, modules and
 * alerts, plus a separate notification shape with typed title values and a link. The constructor
 * starts the three lists empty so views can loop over them without null checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace ViewModels
{
	public class ViewLayout
	{
		public ViewLayout()
		{
			Estabelecimentos = new List<ViewLayoutEstabelecimento>();
			Modulos = new List<ViewLayoutModulo>();
			Alertas = new List<ViewLayoutAlerta>();
		}
		public short ModuloID { get; set; }
		public List<ViewLayoutEstabelecimento> Estabelecimentos { get; set; }
		public List<ViewLayoutModulo> Modulos { get; set; }
		public List<ViewLayoutAlerta> Alertas { get; set; }

		/// <summary>
		/// Retorna a lista de módulos
		/// </summary>
		public List<ViewLayoutModulo> GetModulosValidos()
		{
			// Returns a new list with the same module objects and no filtering, so callers can add
			// or remove items without changing Modulos; it throws if Modulos was set to null.
			return Modulos.ToList();
		}
	}

	public  class ViewLayoutEstabelecimento
	{
		public long ID { get; set; }
		public string Nome{ get; set; }
	}

	public class ViewLayoutModulo
	{
		public short ID { get; set; } 
		public string Nome { get; set; }
		public string Codigo { get; set; }
	}

	public class ViewLayoutAlerta
	{
		public byte Tipo { get; set; }
		public string Nome { get; set; }
	}

	public class ViewLayoutNotificacao
	{
		public byte Tipo { get; set; }
		public string Titulo { get; set; }
		public string SubTitulo { get; set; }

		public object ValorTiulo{ get; set; }
		public object ValorSubTitulo { get; set; }
		public string link { get; set; }
	}
}
