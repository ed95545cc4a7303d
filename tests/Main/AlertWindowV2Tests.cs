/*
 * Writes a one-window layout into the server data's Cloud folder, makes it the default layout,
 * starts the program and waits for the v2 alert window it opens, then checks that window's grid
 * headers.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using Xunit;

namespace Tests.Main
{
    /// <summary>
    /// The v2 alert window as the main program opens it from the server's default layout.
    /// </summary>
    [Collection("Windows")]
    public class AlertWindowV2Tests
    {
        [Fact]
        public void TheStrategysSymbolColumnIsTheOnlySymbolColumn()
        {
            using (MainProgram program = new MainProgram())
            {
                XmlDocument layout = new XmlDocument();
                // The &amp; entities keep the CONFIG valid inside an XML attribute; show0 and
                // show1 ask for D_Symbol and Price next to the window's own columns.
                layout.LoadXml("<LAYOUT><WINDOW FORM_TYPE=\"" + AlertForm.FORM_TYPE + "\" CONFIG=\"Sh_NHP=on&amp;show0=D_Symbol&amp;show1=Price&amp;WN=Highs\" /></LAYOUT>");
                Directory.CreateDirectory(Path.Combine(program.Data.Folder, "Cloud"));
                layout.Save(Path.Combine(program.Data.Folder, "Cloud", "START.xml"));
                // START names the file saved just above, and it is set before Run starts the main
                // form.
                program.Data.DefaultLayoutCode = "START";
                program.Run(() =>
                {
                    DataGridView grid = null;
                    Assert.True(MainProgram.PumpUntil(() =>
                    {
                        AlertWindowV2 window = Application.OpenForms.OfType<AlertWindowV2>().FirstOrDefault();
                        // Single throws if the window holds more than one grid; grid stays null
                        // until the window exists.
                        grid = window?.Controls.OfType<DataGridView>().Single();
                        return grid != null && grid.Columns.Count > 0;
                    }));
                    // Equal compares the arrays in order, so exactly these four headers must
                    // appear, with only one Symbol.
                    Assert.Equal(new[] { "Time", "Description", "Symbol", "Price" },
                        grid.Columns.Cast<DataGridViewColumn>().Select(column => column.HeaderText).ToArray());
                });
            }
        }
    }
}
