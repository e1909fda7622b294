/*
 * Tree node with id and name whose children list starts empty in the constructor, so adding needs
 * no null check.
 */
using System.Collections.Generic;

namespace ViewModels.RH
{
	public class OrganogramaViewModel
	{
		public OrganogramaViewModel()
		{
			children = new List<OrganogramaViewModel>();
		}

		public long id { get; set; }
		public string name { get; set; }
		public List<OrganogramaViewModel> children { get; set; }
	}
}
