/*
 * Upgrades a loaded map in place through a chain of version steps. Convert compares the map's
 * Version with the table entries, and each step rewrites the data and sets Version to the next
 * entry. A map at the first entry therefore runs both steps, one at the second entry runs only the
 * last step, and maps at the later entries are left untouched. GetFileVersion reads a version
 * attribute from raw XML and is independent of the steps.
 */
using System.Collections.Generic;
using System.Xml;

namespace Welralix.Cyleza.Model.Converters
{
	public class OldVersionsConverter
	{
		private static readonly List<string> versions = new List<string>(new string[] { "", "0.1.3", "0.1.8", "0.1.13" });

		public static void Convert(Map map)
		{
			if (map.Version == versions[0])
				To013(map);
			// This is not an else-if: after To013 sets Version to the second entry, this check
			// also passes, so the oldest maps chain through both steps.
			if (map.Version == versions[1])
				To018(map);
		}

		private static void To013(Map map)
		{
			ResultSet resultSet = map.GetResultSetByFilter(null);
			foreach (MapData.NodesRow node in resultSet.Nodes)
			{
				if (map.GetNodeById(node.Space) == null)
					map.ChangeNodeSpace(node.Id, node.Space);
			}
			map.Version = versions[1];
		}

		private static void To018(Map map)
		{
			Filter filter = Filter.GetSelectionFilter(new Selection(new string[] { "$NODE" }));
			foreach (MapData.NodesRow node in map.GetResultSetByFilter(filter).Nodes)
			{
				// The $NODE node itself is not turned into a type, since it is among the obsolete
				// ids removed below.
				if (node.Id == "$NODE")
					continue;
				node.Space = "$NODE_TYPE";
				node.Type = "$EMPTY_NODE_TYPE";
				// Each node linking to this one takes it as its Type, and that link is dropped, so
				// link-based typing becomes a Type field.
				foreach (MapData.LinksRow link in node.GetLinksRowsByToLinks())
				{
					map.GetNodeById(link.From).Type = node.Id;
					map.RemoveLink(link.Id);
				}
			}

			filter = Filter.GetSelectionFilter(new Selection(new string[] { "$SPACE" }));
			foreach (MapData.NodesRow space in map.GetResultSetByFilter(filter).Nodes)
			{
				space.Space = "$SPACE";
				space.Type = "$EMPTY_NODE_TYPE";
			}

			filter = Filter.GetSelectionFilter(new Selection(new string[] { "$LINK" }));
			foreach (MapData.NodesRow linkType in map.GetResultSetByFilter(filter).Nodes)
			{
				linkType.Space = "$LINK_TYPE";
				linkType.Type = "$EMPTY_NODE_TYPE";
			}

			// Each id is removed only when Map.MandatoryIds lacks it, so ids the current model
			// still requires survive.
			string[] obsoleteIds = new string[] { "$LINK", "$HAS_TYPE", "$HAS_SPACE", "$NODE", "$SPACE" };
			foreach (string id in obsoleteIds)
			{
				if (!Map.MandatoryIds.Contains(id))
					map.RemoveNode(id);
			}

			// Links whose Type names one of the obsolete relation ids are deleted after the node
			// pass.
			foreach (MapData.LinksRow link in map.GetResultSetByFilter(null).Links)
			{
				if (link.Type == "$HAS_TYPE" || link.Type == "$HAS_SPACE")
					map.RemoveLink(link.Id);
			}

			map.Version = versions[2];
		}

		/// <summary>
		/// Returns the version attribute of the sole MapData element, or an empty string when there
		/// is not exactly one such element or it has no version attribute.
		/// </summary>
		private static string GetFileVersion(XmlDocument doc)
		{
			XmlNodeList elements = doc.GetElementsByTagName("MapData");
			if (elements.Count == 1)
			{
				XmlNode element = elements[0];
				XmlAttribute versionAttribute = element.Attributes["version"];
				if (versionAttribute != null)
					return versionAttribute.Value;
			}
			return string.Empty;
		}
	}
}
