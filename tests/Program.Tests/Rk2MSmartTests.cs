/*
 * Runs Rk2MSmart's entry point in-process with ini files written to the temp folder, and checks
 * the exit code of each rejection: argument count, missing ini, empty file, long name, second copy
 * and missing settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests
{
    // Rk2MSmart's Main (Rk2MobileMain) and its checks, up to the connection to the transfer program.
    // Main starts WinForms, which needs an X display under Mono: the tests run under xvfb-run.
    public class Rk2MSmartTests : TempFolderTests
    {
        /// <summary>
        /// The settings key under the current user. The registry test removes it and then puts back
        /// any values it found.
        /// </summary>
        private const string SettingsKey = @"Software\TELDANEX\Raku2Smart\Rk2Mobile";

        [Fact]
        public void NoArgumentOrTwoArgumentsExitWith3()
        {
            Assert.Equal(3, Run());
            // The second case passes a valid ini plus one more argument, so only the argument
            // count causes code 3.
            Assert.Equal(3, Run(Ini(Data("a.pdf", "x")), "second"));
        }

        [Fact]
        public void MissingIniExitsWith4()
        {
            Assert.Equal(4, Run(Path.Combine(dir, "none.ini")));
        }

        [Fact]
        public void EmptyFileExitsWith18AndDeletesOnlyTheIni()
        {
            string empty = Data("empty.pdf", "");
            string ini = Ini(empty);
            Assert.Equal(18, Run(ini));
            Assert.False(File.Exists(ini));
            Assert.True(File.Exists(empty));
        }

        [Fact]
        public void NameOver80CharactersExitsWith12()
        {
            // 77 letters plus .pdf make 81 characters, one past 80.
            Assert.Equal(12, Run(Ini(Data(new string('a', 77) + ".pdf", "x"))));
        }

        [Fact]
        public void SecondRunningCopyExitsWith6()
        {
            // Main's mutex is Application.ProductName of Rk2MSmart: with no AssemblyProduct, WinForms takes the last
            // part of the namespace of its start (TELDANEX.Raku2.Mobile).
            string productName = Assembly.Load("Rk2MSmart").EntryPoint.DeclaringType.Namespace.Split('.').Last();
            // held tells the test that the other thread owns the mutex, and done tells that thread
            // to release it. The mutex is held on its own thread because a Mutex must be released
            // by the thread that acquired it.
            using (ManualResetEventSlim held = new ManualResetEventSlim())
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Thread first = new Thread(() =>
                {
                    using (Mutex running = new Mutex(false, productName))
                    {
                        running.WaitOne();
                        held.Set();
                        done.Wait();
                        running.ReleaseMutex();
                    }
                });
                first.Start();
                held.Wait();
                try
                {
                    Assert.Equal(6, Run(Ini(Data("a.pdf", "x"))));
                }
                finally
                {
                    // In finally, so the mutex is released and the thread joined even when the
                    // assertion fails.
                    done.Set();
                    first.Join();
                }
            }
        }

        [Fact]
        public void MissingRegistryValuesExitWith5AndDeleteTheListedFiles()
        {
            Dictionary<string, object> saved = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                // key is null when the settings key is absent, leaving saved null so nothing is
                // restored afterwards.
                saved = key?.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            }
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            try
            {
                Assert.Equal(5, Run(Ini(Data("a.pdf", "x"))));

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    // Even with these three values, Main still returns 5 and deletes the listed
                    // data file.
                    key.SetValue("WAITCONNECT", 1);
                    key.SetValue("PASSWORD", "1234");
                    key.SetValue("PORT", 50000);
                }
                string data = Data("b.pdf", "x");
                Assert.Equal(5, Run(Ini(data)));
                Assert.False(File.Exists(data));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
                if (saved != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                    {
                        foreach (KeyValuePair<string, object> value in saved)
                        {
                            key.SetValue(value.Key, value.Value);
                        }
                    }
                }
            }
        }

        // Calls Rk2MSmart's Main as the program's start does; Environment.ExitCode, which Main sets, is reset.
        private static int Run(params string[] args)
        {
            try
            {
                // EntryPoint is Main, invoked with args as its single parameter, and its return
                // value is unboxed as an int.
                return (int)Assembly.Load("Rk2MSmart").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        private string Data(string name, string content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private string Ini(params string[] files)
        {
            string path = Path.Combine(dir, "app.ini");
            // For two files the ini reads [FILES], FileCount=2, File1=..., File2=..., numbered
            // from 1, always in app.ini.
            File.WriteAllLines(path, new[] { "[FILES]", "FileCount=" + files.Length }
                .Concat(files.Select((file, i) => "File" + (i + 1) + "=" + file)));
            return path;
        }
    }
}
