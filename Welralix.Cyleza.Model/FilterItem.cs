/*
 * Pairs a list of ids with whether a filter keeps them (Include true) or drops them. The single-id
 * constructor always includes.
 */
using System.Collections.Generic;

namespace Welralix.Cyleza.Model
{
	public class FilterItem
	{
		private List<string> items;
		private bool include;

		public List<string> Items
		{
			get { return items; }
		}

		public bool Include
		{
			get { return include; }
		}

		public FilterItem(string id)
			: this(new List<string>(new string[] { id }), true)
		{
		}

		public FilterItem(List<string> ids, bool include)
		{
			this.items = ids;
			this.include = include;
		}
	}
}
