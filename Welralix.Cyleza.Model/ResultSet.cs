/*
 * Bundles the result of a map query: matching node rows, link rows, link-type node rows and a
 * Selection. The constructor replaces any null argument with an empty array or a new Selection, so
 * the getters never return null and callers can iterate over them without checks. The class is
 * marked Serializable.
 */
using System;
using System.Data;

namespace Welralix.Cyleza.Model
{
    [Serializable]
    public class ResultSet
    {
        private readonly MapData.NodesRow[] nodes = new MapData.NodesRow[0];

        public MapData.NodesRow[] Nodes
        {
            get { return nodes; }
        }
        public DataTable NodesTable
        {
            get
            {
                // Adds each row's values through ItemArray rather than the row itself, because a
                // DataRow can belong to only one table. Every read builds a fresh table.
                DataTable table = new MapData.NodesDataTable();
                foreach (MapData.NodesRow node in nodes)
                    table.Rows.Add(node.ItemArray);
                return table;
            }
        }

        private readonly MapData.LinksRow[] links = new MapData.LinksRow[0];

        public MapData.LinksRow[] Links
        {
            get { return links; }
        }

        private readonly Selection selection = new Selection();

        public Selection Selection
        {
            get { return selection; }
        }

        private readonly MapData.NodesRow[] linkType = new MapData.NodesRow[0];

        public MapData.NodesRow[] LinkType
        {
            get { return linkType; }
        }

        public ResultSet(Selection selection,
                         MapData.NodesRow[] nodes, MapData.LinksRow[] links,
                         MapData.NodesRow[] linkType)
        {
            if (selection == null) this.selection = new Selection(); else this.selection = selection;
            if (nodes == null) this.nodes = new MapData.NodesRow[0]; else this.nodes = nodes;
            if (links == null) this.links = new MapData.LinksRow[0]; else this.links = links;
            if (linkType == null) this.linkType = new MapData.NodesRow[0]; else this.linkType = linkType;
        }

        /// <summary>
        /// Compares each node's Id to the argument with string equality and returns the first
        /// match. Returns null when nothing matches or Nodes is empty.
        /// </summary>
        public MapData.NodesRow GetNodeById(string id)
        {
            foreach (MapData.NodesRow node in Nodes)
                if (node.Id == id)
                    return node;
            return null;
        }
    }
}
