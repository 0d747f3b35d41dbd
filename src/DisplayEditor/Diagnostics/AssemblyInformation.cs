/*
 * Reads descriptive metadata attributes and the version number from the process's entry assembly,
 * for display such as an about box. Each text property queries the same cached assembly on every
 * access. It takes the first attribute of its type if one exists and falls back to an empty string
 * otherwise, so callers never need to test for missing attributes. Version alone reads the
 * assembly name instead of an attribute.
 */
using System;
using System.Reflection;

namespace DisplayEditor.Diagnostics
{
    /// <summary>
    /// This static class provides easy access to assembly info.
    /// </summary>
    public static class AssemblyInformation
    {
        #region Public Static Members
        /// <summary>
        /// Gets the assembly title.
        /// </summary>
        public static string Title
        {
            // Attributes are looked up afresh on every read; only the assembly itself is cached.
            get
            {
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
                // Only the first attribute found is used, and with none declared the getter
                // returns an empty string rather than null.
                if (attributes.Length > 0)
                    return ((AssemblyTitleAttribute)attributes[0]).Title;
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Gets the assembly description.
        /// </summary>
        public static string Description
        {
            get
            {
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
                if (attributes.Length > 0)
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly configuration.
        /// </summary>
        public static string Configuration
        {
            get
            {
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), true);
                if (attributes.Length > 0)
                    return ((AssemblyConfigurationAttribute)attributes[0]).Configuration;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly company name.
        /// </summary>
        public static string Company
        {
            get
            {
                // Same pattern as Title: an assembly without this attribute yields an empty
                // string.
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                if (attributes.Length > 0)
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly product name.
        /// </summary>
        public static string Product
        {
            get
            {
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                if (attributes.Length > 0)
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly copyright.
        /// </summary>
        public static string Copyright
        {
            get
            {
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
                if (attributes.Length > 0)
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly trademark.
        /// </summary>
        public static string Trademark
        {
            get
            {
                Object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), true);
                if (attributes.Length > 0)
                    return ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly version as a string.
        /// </summary>
        public static string Version
        {
            get
            {
                return _asm.GetName().Version.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Resolved once when the class is first used, so every property describes the executable
        /// that started the process rather than the library containing this class.
        /// </summary>
        private static Assembly _asm = Assembly.GetEntryAssembly();
    }
}
