/*
 * Checks that external links loaded from XML survive a save-and-reload round trip, and that
 * sending a symbol runs only the links that are enabled. Each link runs a shell command that
 * writes the symbol and exchange into its own temporary file, so the test can tell which links
 * ran. Dispose deletes both files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class ExternalLinkingTests : IDisposable
    {
        private readonly string _on = Path.Combine(Path.GetTempPath(), "link-on-" + Guid.NewGuid().ToString("N"));
        private readonly string _off = Path.Combine(Path.GetTempPath(), "link-off-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            File.Delete(_on);
            File.Delete(_off);
        }

        private static string Link(string name, bool enabled, string file)
        {
            // The program writes the substituted {SYMBOL} {EXCHANGE} into the given file. The
            // redirect is written as &gt; because the string is XML. ENABLED gets bool.ToString,
            // which is True or False.
            return "<LINK NAME='" + name + "' KIND='PROGRAM' TARGET='/bin/sh' ARGUMENTS='-c \"echo {SYMBOL} {EXCHANGE} &gt; " + file + "\"' ENABLED='" + enabled + "'/>";
        }

        [Fact]
        public void ALinkedSymbolStartsTheEnabledProgramsOfTheSavedLinks()
        {
            using (ExternalLinking linking = new ExternalLinking(new XmlDocument()))
            {
                linking.ExternalLinksFromXml("<EXTERNAL_LINKS>" + Link("Notes", true, _on) + Link("Old", false, _off) + "</EXTERNAL_LINKS>");
                // The links survive the user's settings.
                linking.ExternalLinksFromXml(linking.ExternalLinksToXml());
                Assert.Equal(new[] { "Notes", "Old" }, linking.Links.Select(l => l.Name));

                GuiEnvironment.sendSymbolToExternalConnector("MSFT", "NASDAQ");

                // Polls every 50 ms for up to 100 rounds, about five seconds, because the program
                // may not have written the file yet.
                for (int wait = 0; wait < 100 && !(File.Exists(_on) && File.ReadAllText(_on).Trim() != ""); wait++)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal("MSFT NASDAQ", File.ReadAllText(_on).Trim());
                // The disabled link's file must not exist at all.
                Assert.False(File.Exists(_off));
            }
        }
    }
}
