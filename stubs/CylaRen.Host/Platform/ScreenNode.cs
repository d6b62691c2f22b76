// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: one thing on the screen, as the text screen prints it and the typed touches
// find it.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CylaRen.Host.Platform
{
    public sealed class ScreenNode
    {
        public ScreenNode(Element element, string line)
        {
            Element = element;
            Line = line;
        }

        public Element Element { get; }

        /// <summary>What the screen prints for it (null: nothing, only its children).</summary>
        public string Line { get; set; }

        /// <summary>Its own text that 'tap' looks for (defaults to Line).</summary>
        public string Text { get; set; }

        /// <summary>The name 'type' and 'pick' look for: placeholder, title or watermark.</summary>
        public string Field { get; set; }

        /// <summary>The nearest plain text before it on the screen (its label), set by the walk.</summary>
        public string LabelBefore { get; set; }

        /// <summary>What a tap does, or null if it can't be tapped.</summary>
        public Action Tap { get; set; }

        /// <summary>What typing into it does, or null if it takes no text.</summary>
        public Action<string> Enter { get; set; }

        /// <summary>The items 'pick' chooses among, with Choose taking the item's index.</summary>
        public IList<string> Choices { get; set; }

        public Action<int> Choose { get; set; }

        /// <summary>Whether its children are walked (false for buttons, whose text says it all).</summary>
        public bool WalkChildren { get; set; } = true;

        public List<ScreenNode> Children { get; } = new List<ScreenNode>();

        public ScreenNode Parent { get; set; }

        /// <summary>Its own text and all its descendants' texts, one string.</summary>
        public string AllText()
        {
            var parts = new List<string>();
            Collect(this, parts);
            return string.Join(" ", parts);
        }

        private static void Collect(ScreenNode node, List<string> parts)
        {
            string own = node.Text ?? node.Line;
            if (!string.IsNullOrEmpty(own))
            {
                parts.Add(own);
            }

            foreach (var child in node.Children)
            {
                Collect(child, parts);
            }
        }
    }
}
