using System.Windows;
using System.Windows.Controls;
using Welralix.Cyleza.Model;

namespace Welralix.Cyleza
{
    /// <summary>
    /// The main window: shows a new map's name as its title and the map's own nodes in a list; when
    /// closed it saves the settings and cleans the map's temp files.
    /// </summary>
    public class WindowMain : Window
    {
        public WindowMain(CylezaSettings settings)
        {
            Map map = MapManager.NewMap();
            Title = map.GetName();

            ListBox nodes = new ListBox();
            foreach (MapData.NodesRow node in map.GetResultSetByFilter(Filter.GetSpaceFilter(new FilterItem(Map.SystemSpacesIds, false))).Nodes)
                nodes.Items.Add(node.Name);
            Content = nodes;

            Closed += delegate
            {
                settings.Save();
                MapManager.CleanUpTempFiles();
            };
        }
    }
}
