/*
 * Example of the map model: opens the map file given on the command line (.cyleza, .mm or .mmap),
 * prints its name, its own nodes and their links, and, given a second path, saves it there.
 */
using System;
using Welralix.Cyleza.Model;

namespace MapExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Map map = MapManager.OpenMap(args[0]);
            Console.WriteLine("Map: " + map.GetName());

            ResultSet own = map.GetResultSetByFilter(Filter.GetSpaceFilter(new FilterItem(Map.SystemSpacesIds, false)));
            foreach (MapData.NodesRow node in own.Nodes)
                Console.WriteLine("Node: " + node.Name);
            foreach (MapData.LinksRow link in own.Links)
                Console.WriteLine("Link: {0} -> {1} ({2})", map.GetNodeById(link.From).Name, map.GetNodeById(link.To).Name, map.GetNodeById(link.Type).Name);

            if (args.Length > 1)
            {
                MapManager.SaveMap(map, args[1]);
                Console.WriteLine("Saved: " + args[1]);
            }
            MapManager.CleanUpTempFiles();
        }
    }
}
