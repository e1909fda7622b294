/*
 * Recursive node with text, tags and child nodes; nodes stays null until assigned.
 */
using System.Collections.Generic;

namespace ViewModels.Componente
{
    public class TreeView
    {
        public string text { get; set; }
        public string tags { get; set; }

        public List<TreeView> nodes { get; set; }
    }
}
