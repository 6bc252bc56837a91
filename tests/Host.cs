/*
 * Gives each test a fresh plug-in and settings page: the constructor writes or removes the config
 * file, captures console output, then builds the page. Dispose undoes the patches and resets
 * static state, so one Host must be disposed before the next is created, since both use the same
 * config path and globals.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using SliderSens;
using Xunit;

// Harmony patches and the plug-in's state are global to the process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SliderSens.Tests
{
    // Loads the plug-in with a config file and the example's settings page; on Dispose removes
    // its patches and clears the static state of the plug-in and of the host.
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Relative, so it resolves against the test run's working directory.
        /// </summary>
        static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
        readonly StringWriter _log = new StringWriter();
        readonly TextWriter _console = Console.Out;

        public readonly SettingsPage Page;

        public Host(string config = null)
        {
            // Removing any old file means a null config leaves the plug-in to write its defaults,
            // as the load test expects.
            if (File.Exists(ConfigPath))
                File.Delete(ConfigPath);
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, config);
            }
            // Redirected before the page creates the plug-in, so everything logged while loading
            // is captured.
            Console.SetOut(_log);
            Page = new SettingsPage();
        }

        public string Log => _log.ToString();
        public string ConfigText => File.ReadAllText(ConfigPath);
        public SliderOption this[string slider] => Page.Sliders[slider];

        // Plays the commands, one a line.
        public void Run(params string[] commands)
        {
            foreach (string command in commands)
                Assert.Null(Page.Run(command));
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            new Harmony(Plugin.Guid).UnpatchSelf();
            Clear(typeof(Plugin).Assembly);
            Clear(typeof(SliderOption).Assembly);
            // Runs after the clearing so the next host always starts with the keyboard active.
            InputManager.UsingKeyboard = true;
        }

        static void Clear(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Constants are skipped because they cannot be set, and compiler-generated
                    // types such as lambda caches are left intact.
                    if (field.IsLiteral || type.IsDefined(typeof(CompilerGeneratedAttribute)))
                        continue;
                    object value = field.GetValue(null);
                    // Arrays are fixed-size and excluded; collections are emptied in place, so
                    // even readonly ones are reset.
                    if (value is IList list && !field.FieldType.IsArray)
                        list.Clear();
                    else if (value is IDictionary dictionary)
                        dictionary.Clear();
                    else if (!field.IsInitOnly && !(value is Delegate))
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
        }
    }
}
