/*
 * Holds one query over map data: a selection, a name search string, and three FilterItem criteria
 * for type, space and link type. Every field is set only in the constructor and read through
 * getters, so a filter does not change after it is built. Each static factory sets exactly one
 * criterion and leaves the other four null, so a consumer can tell which kind of filter it holds
 * by checking which property is non-null.
 */
namespace Welralix.Cyleza.Model
{
    public class Filter
    {
        private Selection selection;

        public Selection Selection
        {
            get { return selection; }
        }

        private string nameQuery;

        public string NameQuery
        {
            get { return nameQuery; }
        }

        private FilterItem typeFilter;
        private FilterItem spaceFilter;
        private FilterItem linkTypeFilter;

        public FilterItem SpaceFilter
        {
            get { return spaceFilter; }
        }

        public FilterItem TypeFilter
        {
            get { return typeFilter; }
        }

        public FilterItem LinkTypeFilter
        {
            get { return linkTypeFilter; }
        }

        /// <summary>
        /// Any argument may be null; each one is stored as given, with no checks or copies.
        /// </summary>
        public Filter(Selection selection, string nameQuery, FilterItem typeFilter, FilterItem spaceFilter, FilterItem linkTypeFilter)
        {
            this.selection = selection;
            this.nameQuery = nameQuery;
            this.typeFilter = typeFilter;
            this.spaceFilter = spaceFilter;
            this.linkTypeFilter = linkTypeFilter;
        }

        public static Filter GetSelectionFilter(Selection selection)
        {
            return new Filter(selection, null, null, null, null);
        }
        public static Filter GetSearchFilter(string nameQuery)
        {
            return new Filter(null, nameQuery, null, null, null);
        }
        public static Filter GetTypeFilter(FilterItem typeFilter)
        {
            return new Filter(null, null, typeFilter, null, null);
        }
        public static Filter GetSpaceFilter(FilterItem spaceFilter)
        {
            return new Filter(null, null, null, spaceFilter, null);
        }
        public static Filter GetLinkTypeFilter(FilterItem linkTypeFilter)
        {
            return new Filter(null, null, null, null, linkTypeFilter);
        }

    }
}
