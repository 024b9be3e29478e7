/*
 * Reads a MindManager .mmap file, a zip whose Document.xml holds the topic tree in the "ap"
 * namespace, into a new Map. ParseTopic starts at the central topic, maps it onto the main node,
 * and walks the subtopics recursively: each becomes a new node linked from its parent, and its OId
 * is recorded in ids. Relationships are read only after the whole tree is parsed, so both of their
 * ends already have map ids.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Welralix.Cyleza.Model.Styles;

namespace Welralix.Cyleza.Model.Converters
{
	public class MindManagerConverter
	{
		private const string ApNamespace = "http://schemas.mindjet.com/MindManager/Application/2003";

		private Map map = new Map();
		private Dictionary<string, string> ids = new Dictionary<string, string>();
		private XmlNamespaceManager ns;

		public Map Convert(string path)
		{
			XmlDocument xml = new XmlDocument();
			using (ZipArchive archive = new ZipArchive(File.OpenRead(path)))
			using (Stream stream = archive.GetEntry("Document.xml").Open())
				xml.Load(stream);
			ns = new XmlNamespaceManager(xml.NameTable);
			ns.AddNamespace("ap", ApNamespace);

			ParseTopic(xml.SelectSingleNode("/ap:Map/ap:OneTopic/ap:Topic", ns), null);
			foreach (XmlNode relationship in xml.SelectNodes("//ap:Relationships/ap:Relationship", ns))
			{
				XmlNodeList ends = relationship.SelectNodes("ap:ConnectionGroup/ap:Connection/ap:ObjectReference/@OIdRef", ns);
				// A relationship becomes a link only when it has exactly two ends and both are
				// known topics. In the test, the relationship from "d" to "t" links Design to
				// Test.
				if (ends.Count == 2 && ids.ContainsKey(ends[0].Value) && ids.ContainsKey(ends[1].Value))
					map.AddLink(ids[ends[0].Value], ids[ends[1].Value]);
			}
			return map;
		}

		private void ParseTopic(XmlNode topic, MapData.NodesRow parentNode)
		{
			XmlNode text = topic.SelectSingleNode("ap:Text/@PlainText", ns);
			string nodeText = text == null ? string.Empty : text.Value;
			MapData.NodesRow mapNode;
			if (parentNode == null)
			{
				mapNode = map.GetNodeById(Map.MainNodeId);
				map.ChangeNodeName(mapNode.Id, nodeText);
			}
			else
			{
				mapNode = string.IsNullOrEmpty(nodeText) ? map.AddNode() : map.AddNode(nodeText);
				map.AddLink(parentNode.Id, mapNode.Id);
				// Topics directly under the central topic get a random fill, and deeper topics
				// copy their parent's. A whole branch therefore shares one colour, as the test
				// checks for Build and Test.
				string color = parentNode.Id == Map.MainNodeId ? Style.GetRandomColor().ToString() : parentNode.NodeStyle.FillColor;
				map.ChangeNodeFillColor(mapNode.Id, color);
			}
			if (topic.Attributes["OId"] != null) ids[topic.Attributes["OId"].Value] = mapNode.Id;

			foreach (XmlNode child in topic.SelectNodes("ap:SubTopics/ap:Topic", ns))
				ParseTopic(child, mapNode);
		}
	}
}
