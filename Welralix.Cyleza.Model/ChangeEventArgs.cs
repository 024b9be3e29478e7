/*
 * Event data for a map change: it carries the Change value and the ids of the nodes involved, both
 * set once in a constructor and exposed read-only.
 */
using System;

namespace Welralix.Cyleza.Model
{
    public class ChangeEventArgs : EventArgs
    {
        private readonly Change change;
        private readonly string[] nodeIds;

        public ChangeEventArgs(Change change)
        {
            this.change = change;
            // The single-argument form gives an empty array, so NodeIds is never null from this
            // constructor.
            nodeIds = new string[0];
        }

        public ChangeEventArgs(Change change, string[] nodeIds)
        {
            this.change = change;
            this.nodeIds = nodeIds;
        }


        public Change Change
        {
            get { return change; }
        }


        public string[] NodeIds
        {
            get { return nodeIds; }
        }

    }
}
