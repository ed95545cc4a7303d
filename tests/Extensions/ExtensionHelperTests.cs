/*
 * Checks that ExtensionHelper calls a static factory, found by file name and method name, with the
 * host as its argument, and keeps the returned objects. TestFactories supplies one factory of the
 * expected shape and one returning List<string>, which adds nothing.
 */
using System;
using System.Collections.Generic;
using CyleNia.Extensions;
using Xunit;

namespace Tests.Extensions
{
    /// <summary>
    /// A factory that the loader finds in this test assembly, as it finds GetExtensions in an extension DLL.
    /// </summary>
    public static class TestFactories
    {
        public static IList<object> GetTestExtensions(object mainProgram)
        {
            // Returning the host as the second item lets the test check, by reference, which
            // object the loader passed in.
            return new List<object> { "first", mainProgram };
        }

        public static List<string> GetWrongTypedExtensions(object mainProgram)
        {
            return new List<string> { "not an IList<object>" };
        }
    }

    public class ExtensionHelperTests
    {
        [Fact]
        public void FactoryInTheEntryFolderIsCalledWithTheMainProgram()
        {
            var host = new RecordingHost(null);
            var helper = new ExtensionHelper(host, "Tests.dll", "GetTestExtensions");
            Assert.Equal(2, helper.Extensions.Count);
            Assert.Same(host, helper.Extensions[1]);
            Assert.Equal(new[] { "first" }, helper.GetExtensions<string>());
        }

        [Fact]
        public void FactoryThatReturnsAnotherListTypeAddsNothing()
        {
            var helper = new ExtensionHelper(new RecordingHost(null), "Tests.dll", "GetWrongTypedExtensions");
            Assert.Empty(helper.Extensions);
        }
    }
}
