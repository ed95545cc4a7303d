/*
 * Turns a windows XML blob into a menu tree. Execute parses the bytes and flattens the numbered
 * NAME, LAYOUT, CATEGORY and ID properties into MenuItems linked by Parent names. It then nests
 * them by recursion, starting from the items with an empty parent. MenuItemsMap keeps the flat
 * list after Execute and shares the same objects as the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

using CyleNia.TIProData;
using CyleNia.XML;
using MarketExplorer.Menu.Models;

namespace MarketExplorer.Menu
{
    public class MarketExplorerMenuTreeGeneratorCommand
    {
        private byte[] MenuXml { get; set; }
        private XmlDocument MenuXmlDoc { get; set; }
        public List<MenuItem> MenuItemsMap { get; set; } = new List<MenuItem>();

        public MarketExplorerMenuTreeGeneratorCommand(byte[] menuXml) {
            MenuXml = menuXml;
        }

        public List<MenuItem> Execute()
        {

            MenuXmlDoc = new XmlDocument();
            MenuXmlDoc = XmlHelper.Get(this.MenuXml);
            MenuItemsMap = GenerateMenuItemsMap(MenuXmlDoc);
            List<MenuItem> MenuTree = new List<MenuItem>();
            GenerateMenuTree(MenuTree, string.Empty, MenuItemsMap);
            return MenuTree;
        }

        private void GenerateMenuTree(List<MenuItem> tree, string parentId, List<MenuItem> allMenu)
        {
            // Parent matching ignores case, and nameless items are left out; recursion happens
            // only when some item names this one as its parent.
            foreach (var menu in allMenu.Where(x => x.Name.HasValue() && x.Parent.EqualsIgnoreCase(parentId)))
            {
                tree.Add(menu);
                if (allMenu.Any(x => x.Parent.EqualsIgnoreCase(menu.Name)))
                {
                    GenerateMenuTree(menu.Children, menu.Name, allMenu);
                }
            }
        }

        private List<MenuItem> GenerateMenuItemsMap(XmlDocument xmlDoc)
        {
            var xSubWindows = xmlDoc.Node();
            if (xSubWindows == null)
                return new List<MenuItem>();

            // A root whose type property is not windows gives an empty list rather than an error.
            if (xSubWindows.Property("type", "") != "windows")
                return new List<MenuItem>();

            var menuItems = new List<MenuItem>();

            var count = xSubWindows.Property("cnt", 0);
            for (var i = 1; i <= count; i++)
            {
                string name  = xSubWindows.Property("NAME" + i.ToString(), "");
                string layout = xSubWindows.Property("LAYOUT" + i.ToString(), "");
                string subMenu = name;
                string parent = string.Empty;
                var cat = xSubWindows.Property("CATEGORY" + i.ToString(), "");
                // A category is a |-separated path: for CATEGORY1 "Stocks|Gaps" and NAME1 "Gap
                // Up", this adds Stocks at the root, Gaps under Stocks, and then Gap Up under
                // Gaps.
                string[] subMenuName = cat.Split(new char[] { '|' });

                if (cat.HasValue() && subMenuName.Length != 0 && !(subMenuName.Length < 0))
                {
                    for (int j = 0; j < subMenuName.Length; j++)
                   {
                        var sub = subMenuName[j];
                        parent = sub;

                        // A segment is added only when no item yet names it as a parent, so a
                        // second window in Stocks|Gaps finds Gaps and Gap Up already present and
                        // adds no duplicates.
                        if (!menuItems.Any(x => x.Parent == subMenuName[j]))
                        {
                            var newMenu = new MenuItem() { Name = subMenuName[j] };
                            if (j > 0)
                            {
                                newMenu.Parent = subMenuName[j - 1];
                            }
                            menuItems.Add(newMenu);
                        }
                    }
                }

                var id = xSubWindows.Property("ID" + i.ToString(), 0);
                // If an item such as a category already has this window's name, it is reused and
                // overwritten with the window's id, parent and layout instead of a second item
                // being added.
                var currentMenu = menuItems.FirstOrDefault(x => x.Name == name);
                
                if(currentMenu != null)
                {
                    currentMenu.Id = id;
                    currentMenu.Name = name;
                    currentMenu.Parent = parent;
                    currentMenu.Layout = layout;
                }
                else
                {
                    menuItems.Add(new MenuItem() { Id = id, Name = name, Parent = parent, Layout  = layout});
                }

            }

            return menuItems;
        }

    }
}
