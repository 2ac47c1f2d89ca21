using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Ac.Mui
{
    /// <summary>
    /// Looks up translated strings in the embedded "...MuiResource" resources of the assembly that
    /// asks, in the chosen Language. A key that is not found comes back as "$(key)", or as the
    /// default the caller gives.
    /// </summary>
    public static class Localization
    {
        private static readonly ConcurrentDictionary<Assembly, ResourceManager> _managers =
            new ConcurrentDictionary<Assembly, ResourceManager>();

        private static string _language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// Two-letter language code ("en", "fr", ...) used for every lookup.
        /// </summary>
        public static string Language
        {
            get { return _language; }
            set { _language = string.IsNullOrEmpty(value) ? "en" : value; }
        }

        public static bool DebugMode { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key)
        {
            return Find(Assembly.GetCallingAssembly(), key) ?? "$(" + key + ")";
        }

        /// <summary>
        /// The default is returned when the key is missing; a found text with "{0}" takes the
        /// second argument as its value, since callers also pass a single format argument here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key, string defaultValue)
        {
            var text = Find(Assembly.GetCallingAssembly(), key);
            if (text == null)
                return defaultValue;
            return text.Contains("{0}") ? string.Format(text, defaultValue) : text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key, params object[] args)
        {
            var text = Find(Assembly.GetCallingAssembly(), key);
            return text == null ? "$(" + key + ")" : string.Format(text, args);
        }

        public static string GetString(Assembly assembly, string key, string defaultValue, object[] args, bool debugMode, bool throwWhenMissing)
        {
            var text = Find(assembly, key);
            if (text == null)
            {
                if (throwWhenMissing)
                    throw new MissingManifestResourceException(key);
                return defaultValue;
            }
            if (debugMode)
                return "[" + key + "] " + text;
            return args == null ? text : string.Format(text, args);
        }

        /// <summary>
        /// Sets the Text of the control and of all its children whose Name is a key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetControlsText(Control control)
        {
            SetTexts(Assembly.GetCallingAssembly(), control, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetControlText(Control control)
        {
            SetTexts(Assembly.GetCallingAssembly(), control, false);
        }

        private static void SetTexts(Assembly assembly, Control control, bool withChildren)
        {
            if (control == null)
                return;
            var text = string.IsNullOrEmpty(control.Name) ? null : Find(assembly, control.Name);
            if (text != null)
                control.Text = text;
            if (!withChildren)
                return;
            foreach (Control child in control.Controls)
                SetTexts(assembly, child, true);
        }

        private static string Find(Assembly assembly, string key)
        {
            if (assembly == null || string.IsNullOrEmpty(key))
                return null;
            var manager = _managers.GetOrAdd(assembly, CreateManager);
            if (manager == null)
                return null;
            try
            {
                return manager.GetString(key, CultureInfo.GetCultureInfo(Language));
            }
            catch (CultureNotFoundException)
            {
                return manager.GetString(key, CultureInfo.InvariantCulture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        private static ResourceManager CreateManager(Assembly assembly)
        {
            string name;
            try
            {
                name = assembly.GetManifestResourceNames()
                    .FirstOrDefault(n => n.EndsWith("MuiResource.resources", StringComparison.Ordinal));
            }
            catch (NotSupportedException)
            {
                return null; // dynamic assemblies hold no resources
            }
            return name == null ? null : new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
        }
    }
}
