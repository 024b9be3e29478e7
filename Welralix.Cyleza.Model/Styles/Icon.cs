/*
 * Describes one icon: its XAML content as a Stream, a title, its parent IconGroup and a node id,
 * all set once in the constructor. The stream is kept exactly as passed, so its position and
 * disposal stay the caller's concern.
 */
using System;
using System.IO;

namespace Welralix.Cyleza.Model.Styles
{
    public class Icon
    {
        private Stream xaml;

        public Stream Xaml
        {
            get { return xaml; }
        }

        private string title;

        public string Title
        {
            get { return title; }
        }

        private IconGroup parent;

        public IconGroup Parent
        {
            get { return parent; }
        }

        private string nodeId;

        public string NodeId
        {
            get { return nodeId; }
        }

        public Icon(String id, IconGroup parent, Stream xaml, string title)
        {
            this.nodeId = id;
            this.xaml = xaml;
            this.title = title;
            this.parent = parent;
        }
    }
}
