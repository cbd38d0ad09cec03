using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the default web proxy and the credential store: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenravelBrick.Tests
{
    /// <summary>
    /// Notes the named values of a registry key, and whether the key was there, and puts them back
    /// on Dispose: values that were absent are deleted, and a key the test made is taken away with
    /// the ancestors it made.
    /// </summary>
    internal sealed class RegistryValues : IDisposable
    {
        private readonly RegistryKey _hive;
        private readonly string _path;
        private readonly string _firstMissing;
        private readonly Dictionary<string, Tuple<object, RegistryValueKind>> _saved = new Dictionary<string, Tuple<object, RegistryValueKind>>();

        public RegistryValues(RegistryHive hive, string path, params string[] names)
        {
            _hive = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            _path = path;
            var parts = path.Split('\\');
            _firstMissing = Enumerable.Range(1, parts.Length).Select(n => string.Join("\\", parts.Take(n)))
                .FirstOrDefault(p => !Exists(p));
            using (var key = _hive.OpenSubKey(path))
            {
                foreach (var name in names)
                {
                    var value = key?.GetValue(name);
                    _saved[name] = value == null ? null : Tuple.Create(value, key.GetValueKind(name));
                }
            }
        }

        /// <summary>Sets a value, making the key when it is missing.</summary>
        public void Set(string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (var key = _hive.CreateSubKey(_path))
            {
                key.SetValue(name, value, kind);
            }
        }

        /// <summary>Deletes a value, if the key is there.</summary>
        public void Delete(string name)
        {
            using (var key = _hive.OpenSubKey(_path, true))
            {
                key?.DeleteValue(name, false);
            }
        }

        private bool Exists(string path)
        {
            using (var key = _hive.OpenSubKey(path))
            {
                return key != null;
            }
        }

        public void Dispose()
        {
            if (_firstMissing != null)
            {
                _hive.DeleteSubKeyTree(_firstMissing, false);
            }
            else
            {
                foreach (var item in _saved)
                {
                    if (item.Value == null)
                    {
                        Delete(item.Key);
                    }
                    else
                    {
                        Set(item.Key, item.Value.Item1, item.Value.Item2);
                    }
                }
            }

            _hive.Dispose();
        }
    }
}
