/*
 * One menu node, linked to its parent by name; Children is filled only when the tree generator
 * nests items.
 */
using System.Collections.Generic;

namespace MarketExplorer.Menu.Models
{
    public class MenuItem
    {

        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Layout { get; set; } = string.Empty;
        public string Parent { get; set; } = string.Empty;
        public List<MenuItem> Children { get; set; } = new List<MenuItem>();
    }
}
