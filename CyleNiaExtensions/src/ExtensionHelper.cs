/*
 * Finds extension DLLs matching a file pattern in the entry assembly's folder, plus its
 * devextensions subfolder in dev mode, and loads each one. On every type that has the named public
 * method, it calls that method with the main program as the sole argument. Returned objects are
 * pooled in one list that callers filter by type through GetExtensions<T>. All loading runs in the
 * constructor, and exceptions are stored rather than thrown, so a bad file or folder is just
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.Extensions
{
    public class ExtensionHelper
    {
        public string FileFilter { get { return _fileFilter; } set { _fileFilter = value; } }
        string _fileFilter = "*Extension.DLL";
        public string ExtensionMethodName { get { return _extensionMethodName; } set { _extensionMethodName = value; } }
        string _extensionMethodName = "GetExtensions";
        /// <summary>
        /// Every object returned by extension methods, in load order; duplicates from different
        /// files are kept.
        /// </summary>
        private List<object> _extensions = new List<object>();
        public IList<object> Extensions { get { return _extensions; } }
        /// <summary>
        /// Holds bare file names (no folder) of DLLs whose extension method succeeded, so a
        /// same-named DLL in devextensions is skipped after the main folder's copy loads.
        /// </summary>
        private HashSet<string> _extensionFileNamesLoaded = new HashSet<string>();
        /// <summary>
        /// Returns a fresh list of the pooled extensions that are T, in load order; the as cast
        /// drops the rest, so T must be a class.
        /// </summary>
        public IList<T> GetExtensions<T>() where T:class
        {
            IList<T> list = new List<T>();
            foreach (var extension in _extensions)
            {
                T item = extension as T;
                if (item != null)
                    list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Last exception caught while loading; each later failure overwrites it.
        /// </summary>
        private Exception _unexpectedFailure;

        private readonly object[] _args;
        private bool _devMode;

        public ExtensionHelper(IMainProgram mainProgram, bool devMode = false)
        {
            _devMode = devMode;
            _args = new object[1];

            HelperStartup(mainProgram);
        }

        public ExtensionHelper(IMainProgram mainProgram, string fileFilter, string extensionMethodName)
        {
            _args = new object[1];
            _fileFilter = fileFilter;
            _extensionMethodName = extensionMethodName;

            // _devMode keeps its default false here, so only the entry folder is scanned.
            HelperStartup(mainProgram);
        }

        private void HelperStartup(IMainProgram mainProgram)
        {
            // Must be set before loading, since LoadFromFile passes _args to each invoked method.
            _args[0] = mainProgram;
            LoadFromDirectory(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

            if (_devMode)
            {
                string dndDevFolder = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\" + "devextensions";
                LoadFromDirectory(dndDevFolder);
            }
        }

        private void LoadFromDirectory(string directoryName)
        {
            try
            {
                string[] fileNames = Directory.GetFiles(directoryName, _fileFilter);
                foreach (string fileName in fileNames)
                    LoadFromFile(fileName);
            }
            catch (Exception exception)
            {
                _unexpectedFailure = exception;
            }

        }

        /// <summary>
        /// Load an extension dll at runtime
        /// </summary>
        /// <param name="extensionFileName">Name of dll file</param>
        private void LoadFromFile(string extensionFileName)
        {
            try
            {
                string fileName = Path.GetFileName(extensionFileName);
                if (_extensionFileNamesLoaded.Contains(fileName))
                {
                    return;
                }
                Assembly assembly = Assembly.LoadFile(extensionFileName);
                Type[] typeList = assembly.GetTypes();
                foreach (Type type in typeList)
                {
                    MethodInfo method = type.GetMethod(_extensionMethodName);
                    if (null != method)
                    {
                        try
                        {
                            // A null target means the method is called as static; a non-matching
                            // signature throws and is caught below, skipping just this type.
                            object result = method.Invoke(null, _args);
                            _extensions.AddRange(result as IList<object>);
                            _extensionFileNamesLoaded.Add(fileName);
                        }
                        catch (Exception exception)
                        {
                            _unexpectedFailure = exception;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _unexpectedFailure = exception;
            }
        }
    }
}
