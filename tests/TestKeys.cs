/*
 * Records, for each created path, the topmost key it adds, so that disposal deletes only what the
 * tests made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace VellaTia.Harvesters.Tests
{
    /// <summary>
    /// Creates keys under Registry.LocalMachine and deletes, on dispose, the topmost key each one added.
    /// </summary>
    sealed class TestKeys : IDisposable
    {
        readonly List<string> _added = new List<string>();

        public RegistryKey Create(string path)
        {
            var parts = path.Split('\\');
            // Walks the prefixes from the shortest; the first missing one is recorded and the rest
            // are skipped, since deleting it removes everything below it. A path that already
            // exists records nothing.
            for (var i = 1; i <= parts.Length; i++)
            {
                var prefix = string.Join("\\", parts.Take(i));
                using (var existing = Registry.LocalMachine.OpenSubKey(prefix))
                {
                    if (existing != null) continue;
                }
                _added.Add(prefix);
                break;
            }
            return Registry.LocalMachine.CreateSubKey(path);
        }

        public void Dispose()
        {
            _added.Reverse();
            foreach (var key in _added)
            {
                // Passing false keeps a key that is already gone from throwing.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }
    }
}
