using System.IO;
using System.Linq;
using Welralix.Cyleza.Model;
using Welralix.Cyleza.Model.Styles;
using Xunit;

namespace Cyleza.Tests
{
    public class MapTests
    {
        [Fact]
        public void NewMapHasSystemNodesAndBuiltInIcons()
        {
            Map map = MapManager.NewMap();
            Assert.Equal("New Map", map.GetName());
            foreach (string id in Map.MandatoryIds) Assert.NotNull(map.GetNodeById(id));
            IconGroup group = map.IconSet.Groups.Single();
            Assert.True(group.Count >= 2);
            foreach (Icon icon in group) Assert.Contains("DrawingGroup", new StreamReader(icon.Xaml).ReadToEnd());
        }
    }
}
