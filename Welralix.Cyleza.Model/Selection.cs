/*
 * Holds a sorted list of string ids plus the id selected last, which is kept apart from the sort
 * order. Selections merge through Add and shrink through Remove. FromString and ToString convert
 * to and from a braced, comma-separated text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Welralix.Cyleza.Model
{
	public class Selection : IEnumerable<string>
	{
		private List<string> ids;
		private string last = null;

		public string this[int index]
		{
			get { return ids[index]; }
		}

		public int Count
		{
			get { return ids.Count; }
		}

		public string Last
		{
			get { return last; }
		}

		public Selection()
		{
			ids = new List<string>();
		}

		public Selection(IEnumerable<string> collection)
		{
			ids = new List<string>(collection);
			//keep track of last selected item
			if (ids.Count > 0) last = ids[ids.Count - 1];
			// Sorting happens after last is taken, so for ("b","a") Last is "b" while ids become
			// [a,b].
			ids.Sort();
		}

		public Selection(params string[] ids) : this(new List<string>(ids))
		{
		}

		public IEnumerator GetEnumerator()
		{
			return ids.GetEnumerator();
		}

		/// <summary>
		/// Compares the sorted id lists item by item; Last takes no part in the comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			Selection sel = obj as Selection;
			if (sel == null || Count != sel.Count) return false;

			for (int i = 0; i < ids.Count; i++)
			{
				if (ids[i] != sel.ids[i]) return false;
			}
			return true;
		}

		public bool Contains(string item)
		{
			return ids.Contains(item);
		}

		public void Add(string item)
		{
			Add(new Selection(item));
		}

		public void Add(Selection step)
		{
			foreach (string id in step)
			{
				// Ids already present are skipped, so Add adds no duplicate.
				if (!ids.Contains(id)) ids.Add(id);
			}
			if (step.Last != null) last = step.Last;
			ids.Sort();
		}

		public bool Contains(Selection selection)
		{
			foreach (string id in selection)
			{
				if (!ids.Contains(id)) return false;
			}

			return true;
		}

		public void Remove(Selection toRemove)
		{
			// Nothing is removed unless every id in toRemove is present.
			if (!Contains(toRemove)) return;

			foreach (string id in toRemove) ids.Remove(id);

			// If the last-selected id was removed, the highest remaining sorted id takes its
			// place, or null when the list is empty.
			if (toRemove.Contains(Last)) last = ids.Count > 0 ? ids[ids.Count - 1] : null;
		}

		public override string ToString()
		{
			string text = "{";
			foreach (string item in ids)
				text += item + ",";
			return text.TrimEnd(',') + "}";
		}

		public static Selection FromString(string arrayString)
		{
			if (arrayString == null) return new Selection();
			arrayString = arrayString.TrimStart('{');
			arrayString = arrayString.TrimEnd('}');
			// For "{b, a}" the braces are trimmed, and splitting on commas and spaces without
			// empty entries gives b and a.
			return new Selection(arrayString.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
		}

		public Selection Clone()
		{
			Selection s = new Selection(ids);
			// Restored because the constructor would set last to the highest sorted id.
			s.last = Last;
			return s;
		}

		IEnumerator<string> IEnumerable<string>.GetEnumerator()
		{
			return ids.GetEnumerator();
		}
	}
}
