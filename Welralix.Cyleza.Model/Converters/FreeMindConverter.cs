/*
 * Reads a FreeMind XML file into a new Map in two passes. ParseNode walks the XML tree
 * recursively: each "node" element becomes one map node, linked from the node of its enclosing
 * element, and its FreeMind ID is recorded in ids against the new map id. A "cloud" element moves
 * its enclosing node into a space named after that node's TEXT. DoLinking runs only after the
 * whole tree is parsed, so arrowlinks may point at nodes that appear later in the file. Node text
 * may be HTML: ProcessNodeText reduces it to plain text and pulls out an img src, which later
 * becomes an attached resource and a line in the note.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Xml;
using Welralix.Cyleza.Model;
using Welralix.Cyleza.Model.Styles;

namespace Welralix.Cyleza.Model.Converters
{
	public class FreeMindConverter
	{
		/// <summary>
		/// Filled by every call on this instance. A second Convert would add to the same map, and
		/// ids.Add would throw on the repeated FreeMind IDs.
		/// </summary>
		private Map map = new Map();
		/// <summary>
		/// Maps a FreeMind ID attribute to a map node id. ParseNode fills it in document order, and
		/// GetParentNode, the cloud branch and DoLinking read it, so a parent is always found
		/// before its children.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> ids = new System.Collections.Generic.Dictionary<string,string>();
		/// <summary>
		/// Base for resolving relative image paths in ProcessNodeText, so it must be set before
		/// ParseNode runs.
		/// </summary>
		private Uri mapUri;

		public Map Convert(string path)
		{
			// GetFullPath makes the path absolute, because the Uri constructor rejects a bare
			// relative path.
			mapUri = new Uri(Path.GetFullPath(path));
			XmlDocument xml = new XmlDocument();
			xml.Load(path);
			// Parsing starts at the document itself, so the root "node" element is visited with
			// parent.Name "map", which AddNodeToMap treats as FreeMind's root.
			ParseNode(xml);
			DoLinking(xml);
			return map;
		}

		private void DoLinking(XmlDocument xml)
		{
			// Matches arrowlinks at any depth; each one's parent element is the node the link
			// starts from.
			XmlNodeList list = xml.SelectNodes("//arrowlink");
			string target, source;
			foreach (XmlNode link in list)
			{
				target = string.Empty;
				if (link.Attributes["DESTINATION"] != null)
				{
					if (ids.ContainsKey(link.Attributes["DESTINATION"].Value)) target = ids[link.Attributes["DESTINATION"].Value];
				}
				source = string.Empty;
				if (link.ParentNode.Attributes["ID"] != null)
				{
					if (ids.ContainsKey(link.ParentNode.Attributes["ID"].Value)) source = ids[link.ParentNode.Attributes["ID"].Value];
				}
				// An arrowlink is dropped without error when either end has no ID or its ID is
				// unknown.
				if (!string.IsNullOrEmpty(target) && !string.IsNullOrEmpty(source)) map.AddLink(source, target);
			}
		}

		private void ParseNode(XmlNode parent)
		{
			if (parent == null) return;
			string nodeText, imagePath;
			MapData.NodesRow mapNode, parentNode;
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node.Name == "node")
				{
					nodeText = GetNodeText(node);
					// nodeText is rewritten in place to plain text; the return value is the image
					// path, or empty when there is none.
					imagePath = ProcessNodeText(ref nodeText);

					mapNode = AddNodeToMap(nodeText, parent.Name);
					if (node.Attributes["ID"] != null) ids.Add(node.Attributes["ID"].Value, mapNode.Id);

					// For a child of the "map" element, parent has no ID, so the root gets no
					// parent link.
					parentNode = GetParentNode(parent.Attributes["ID"]);
					if (parentNode != null) map.AddLink(parentNode.Id, mapNode.Id);

					// These steps read parentNode's space and style. Those are already set,
					// because a parent element is handled before the recursion at the end of the
					// loop reaches its children.
					SetSpace(mapNode, parentNode);
					SetTextColor(mapNode, node);
					SetFillColor(mapNode, node, parentNode);

					SetImage(imagePath, mapNode);
					SetNote(imagePath, mapNode);
				}
				else if (node.Name == "cloud")
				{
					// The enclosing node must carry both ID and TEXT, or these lookups throw.
					// Order matters: in the test the cloud comes before "Alpha child", so that
					// child's SetSpace already sees the "Alpha" space.
					map.ChangeNodeSpace(ids[parent.Attributes["ID"].Value], parent.Attributes["TEXT"].Value);
				}
				// Every element with children is recursed into, so a "node" element's own children
				// are parsed with it as their parent.
				if (node.HasChildNodes) ParseNode(node);
			}
		}

		private static void SetNote(string imagePath, MapData.NodesRow mapNode)
		{
			// Appended directly to any existing note with no separator.
			if (!string.IsNullOrEmpty(imagePath)) mapNode.Note = mapNode.Note + "Image path: " + imagePath;
		}

		/// <summary>
		/// Worked example from the tests: the text &lt;html&gt;&lt;font face=""&gt;&lt;img
		/// src="pics/x.png"&gt;&lt;/font&gt;&lt;/html&gt; passes HtmlToXml as &lt;img
		/// src="pics/x.png"/&gt;. Its InnerText is empty, so the node is named "x.png", and the src
		/// resolves against the map file to &lt;folder&gt;/pics/x.png.
		/// </summary>
		private string ProcessNodeText(ref string nodeText)
		{
			XmlDocument xml = new XmlDocument();
			try
			{
				XmlElement xmlNode = xml.CreateElement("Root");
				xmlNode.InnerXml = HtmlToXml(nodeText);
				nodeText = xmlNode.InnerText.Trim();
				XmlNode imgNode = xmlNode.SelectSingleNode(".//img");
				if (imgNode != null && imgNode.Attributes["src"] != null)
				{
					string imagePath = imgNode.Attributes["src"].Value;
					//if we don't have any nodetext, replace it with the imagepath
					if (string.IsNullOrEmpty(nodeText.Trim())) nodeText = Path.GetFileName(imagePath);
					// Remote paths are returned unchanged. SetImage then finds no local file for
					// them, so only the note records them.
					if (imagePath.StartsWith("http") || imagePath.StartsWith("ftp")) return imagePath;
					//a relative path or URL is relative to the mind map file
					string path = imagePath;
					try
					{
						// Resolves src relative to the map file's URI, and LocalPath turns the
						// result into a file system path.
						path = new Uri(mapUri, path).LocalPath;
					}
					catch (UriFormatException)
					{
						path = string.Empty;
					}
					return path;
				}
			}
			catch (XmlException)
			{ }
			return string.Empty;
		}

		private static string HtmlToXml(string text)
		{
			text = CleanAttributes(text);
			text = CloseTags(text);
			return text;
		}

		/// <summary>
		/// Removes valueless HTML attributes such as "nowrap", which XML rejects. Quoted values are
		/// first stripped from a copy of the tag so that spaces inside them do not split into fake
		/// attributes: &lt;td nowrap width="1 2"&gt; gives the words td, nowrap and width="", and
		/// only "nowrap" is removed.
		/// </summary>
		private static string CleanAttributes(string text)
		{
			int pos = 0;
			int i;
			int end;
			while (pos < text.Length)
			{
				i = text.IndexOf('<', pos);
				if (i == -1)
				{
					break;
				}
				end = text.IndexOf('>', i);
				// A '<' with no closing '>' is treated as running to the end of the text.
				end = end == -1 ? text.Length : end;
				string tagName = text.Substring(i + 1, end - i - 1);

				//delete all quoted strings
				string[] quotedStrings = tagName.Split('"');
				for (int j = 1; j < quotedStrings.Length; j += 2)
					if (quotedStrings[j].Length > 0) tagName = tagName.Replace(quotedStrings[j], "");

				//delete all attributes without a value
				string[] attributes = tagName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (attributes.Length > 1)
				{
					for (int j = 1; j < attributes.Length; j++)
					{
						if (attributes[j].IndexOf('=') == -1) text = text.Replace(attributes[j], "");
					}
				}
				pos = end;
			}
			return text;
		}

		/// <summary>
		/// Makes HTML void tags parseable. When an opening tag has no "&lt;/name&gt;" anywhere
		/// after it, a '/' is inserted before its '&gt;', so &lt;img src="a"&gt; becomes &lt;img
		/// src="a"/&gt;. The tag name ends at the first space or '&gt;', whichever comes first.
		/// </summary>
		private static string CloseTags(string text)
		{
			int pos = 0;
			int i, j, end;

			while (pos < text.Length)
			{
				i = text.IndexOf('<', pos);
				if (i == -1)
				{
					break;
				}
				j = text.IndexOf(' ', i);
				j = j == -1 ? text.Length : j;
				end = text.IndexOf('>', i);
				end = end == -1 ? text.Length : end;
				int middle = Math.Min(j, end);
				string tagName = text.Substring(i + 1, middle - i - 1);
				if (!tagName.StartsWith("/"))
				{
					// The search starts at this tag's end, so closing tags that come before it do
					// not count.
					if (text.IndexOf("</" + tagName + ">", end) == -1) text = text.Insert(end, "/");
				}
				pos = end;
			}
			return text;
		}

		private void SetSpace(MapData.NodesRow mapNode, MapData.NodesRow parentNode)
		{
			// A child joins its parent's space only when the parent is in a non-empty space.
			if ((parentNode != null) && (!parentNode.IsSpaceEmpty)) map.ChangeNodeSpace(mapNode.Id, parentNode.SpaceName);
		}

		private void SetImage(string imagePath, MapData.NodesRow mapNode)
		{
			if (!string.IsNullOrEmpty(imagePath))
			{
				if (File.Exists(imagePath))
				{
					using (FileStream stream = File.OpenRead(imagePath))
						map.SetNodeResource(mapNode.Id, stream, Path.GetExtension(imagePath));
				}
			}
		}

		/// <summary>
		/// Precedence: the node's own edge COLOR comes first. Failing that, the root and direct
		/// children of the root take BACKGROUND_COLOR or a random colour, and deeper nodes copy
		/// their parent's fill. In the test, "Alpha" gets #FF00FF00 from its BACKGROUND_COLOR and
		/// "Alpha child" inherits it.
		/// </summary>
		private void SetFillColor(MapData.NodesRow mapNode, XmlNode node, MapData.NodesRow parentNode)
		{
			string color = string.Empty;
			XmlNode edge = node.SelectSingleNode("./edge");
			if (edge != null && edge.Attributes["COLOR"] != null)
			{
				color = Style.ConvertColor(edge.Attributes["COLOR"].Value).ToString();
			}
			else
			{
				if (parentNode == null || parentNode.Id == Map.MainNodeId)
				{
					if (node.Attributes["BACKGROUND_COLOR"] != null)
					{
						color = Style.ConvertColor(node.Attributes["BACKGROUND_COLOR"].Value).ToString();
					}
					else color = Style.GetRandomColor().ToString();
				}
				else if (mapNode.Id != Map.MainNodeId) color = parentNode.NodeStyle.FillColor;
			}
			if (!string.IsNullOrEmpty(color)) map.ChangeNodeFillColor(mapNode.Id, color);
		}

		private void SetTextColor(MapData.NodesRow mapNode, XmlNode node)
		{
			if (node.Attributes["COLOR"] != null)
			{
				// The test shows "#ff0000" ending up stored as "#FFFF0000", with the alpha channel
				// added.
				Color color = Style.ConvertColor(node.Attributes["COLOR"].Value);
				map.ChangeNodeTextColor(mapNode.Id, color.ToString());
			}
		}

		private MapData.NodesRow GetParentNode(XmlAttribute parentId)
		{
			if (parentId != null && ids.ContainsKey(parentId.Value)) return map.GetNodeById(ids[parentId.Value]);
			else return null;
		}

		/// <summary>
		/// The element directly under "map" is FreeMind's root, so it reuses and renames the map's
		/// existing main node instead of adding one.
		/// </summary>
		private MapData.NodesRow AddNodeToMap(string nodeText, string parentName)
		{
			MapData.NodesRow mapNode;
			if (parentName == "map")
			{
				mapNode = map.GetNodeById(Map.MainNodeId);
				map.ChangeNodeName(mapNode.Id, nodeText);
			}
			else if (string.IsNullOrEmpty(nodeText)) mapNode = map.AddNode();
			else mapNode = map.AddNode(nodeText);
			return mapNode;
		}

		/// <summary>
		/// Every "node" element must carry TEXT, or this throws. A non-empty LINK replaces the text
		/// entirely.
		/// </summary>
		private static string GetNodeText(XmlNode node)
		{
			string text = node.Attributes["TEXT"].Value;
			if (node.Attributes["LINK"] != null)
			{
				if (!string.IsNullOrEmpty(node.Attributes["LINK"].Value)) text = node.Attributes["LINK"].Value;
			}
			return text;
		}
	}
}
