/*
 * Holds the current map in static state. Creating or opening a map first deletes the previous
 * map's temp files and then makes the new map current. OpenMap picks the reader from the file
 * extension: two external mind-map formats go through converters and the native format loads
 * directly. Saving writes the given map and leaves the current map unchanged.
 */
using System;
using System.Text;
using Welralix.Cyleza.Model.Converters;
using System.IO;

namespace Welralix.Cyleza.Model
{
    public class MapManager
    {
        /// <summary>
        /// This is a folder under the system temp directory.
        /// </summary>
        internal static readonly string TempPath = Path.GetTempPath() + "CylezaMaps";


        private static Map currentMap;

        public static Map CurrentMap
        {
            get { return currentMap; }
        }


        private MapManager()
        {
            if (!Directory.Exists(TempPath))
                Directory.CreateDirectory(TempPath);
        }


        public static Map NewMap()
        {
            // Cleanup runs before the file is read, so a failed open has already removed the old
            // map's temp files while that map stays current.
            CleanUpTempFiles();

            Map map = new Map();
            currentMap = map;
            return map;
        }


        public static Map OpenMap(string url)
        {
            CleanUpTempFiles();

            Map map = null;
            // The string match is exact and case-sensitive, so any other extension leaves map
            // null.
            switch (Path.GetExtension(url))
            {
                case ".mm":
                    FreeMindConverter parser = new FreeMindConverter();
                    map = parser.Convert(url);
                    break;

                case ".mmap":
                    MindManagerConverter converter = new MindManagerConverter();
                    map = converter.Convert(url);
                    break;

                case ".cyleza":
                    map = new Map(url);
                    break;
            }

            // A converter that returns null also ends here.
            if (map == null)
                throw new ApplicationException("Can not open file: \"" + url + "\"!");

            currentMap = map;

            return map;
        }


        public static void SaveMap(Map map)
        {
            // A map without a Url must be saved through the overload that takes a url.
            if (string.IsNullOrEmpty(map.Url))
                throw new ArgumentNullException("Map url is null");

            SaveMap(map, map.Url);
        }


        public static void SaveMap(Map map, string url)
        {
            map.Save(url);
        }


        public static void CleanUpTempFiles()
        {
            if (currentMap != null)
                currentMap.DeleteTempFiles();
        }
    }
}
