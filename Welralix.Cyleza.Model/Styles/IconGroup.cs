/*
 * Holds an ordered list of icons under a group name and node id, with an internal flag marking the
 * default group.
 */
using System.Collections;
using System.Collections.Generic;

namespace Welralix.Cyleza.Model.Styles
{
	public class IconGroup : IEnumerable<Icon>
	{
		public IconGroup(string name, string id)
		{
			this.name = name;
			this.id = id;
		}

		public string NodeId
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		internal bool IsDefault
		{
			get { return isDefault; }
		}

		readonly List<Icon> icons = new List<Icon>();
		private string name;
		private string id;
		private bool isDefault = false;

		/// <summary>
		/// Returns the live list, so callers can change the group's contents directly.
		/// </summary>
		public List<Icon> Icons
		{
			get { return icons; }
		}

		internal void SetAsDefault()
		{
			isDefault = true;
		}

		public Icon GetNext(Icon current)
		{
			// Cycles through the list: with icons [a,b,c], c yields a, b yields c, and an icon not
			// in the group yields null.
			int pos = Icons.IndexOf(current);
			if (pos == -1) return null;
			else if (pos == Icons.Count - 1) return Icons[0];
			else return Icons[pos + 1];
		}

		public void Add(Icon icon)
		{
			icons.Add(icon);
		}

		IEnumerator<Icon> IEnumerable<Icon>.GetEnumerator()
		{
			return Icons.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Icons.GetEnumerator();
		}

		public bool Contains(Icon icon)
		{
			return Icons.Contains(icon);
		}

		public int Count
		{
			get { return Icons.Count; }
		}
	}
}
