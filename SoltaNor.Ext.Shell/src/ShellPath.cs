using System;
using System.Linq;

namespace SoltaNor.Ext.Shell
{
    /// <summary>
    /// A path of the SoltaNor PowerShell providers, <c>[Provider::][Drive:][\]part\part...</c>,
    /// split into its qualifiers and parts. Both '\' and '/' separate parts.
    /// </summary>
    public class ShellPath
    {
        public const string SEPARATOR = @"\";
        private static readonly char[] separators = { '\\', '/' };

        public ShellPath(string path)
        {
            string rest = path ?? "";
            int p = rest.IndexOf("::", StringComparison.Ordinal);
            if (p >= 0)
            {
                Provider = rest.Substring(0, p);
                rest = rest.Substring(p + 2);
            }
            // A drive name ends at the first ':' before any separator; a ':' further on belongs to a name.
            int d = rest.IndexOf(':');
            if (d >= 0 && rest.IndexOfAny(separators, 0, d) < 0)
            {
                Drive = rest.Substring(0, d);
                rest = rest.Substring(d + 1);
            }
            ProviderPathParts = rest.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsProviderQualified
        {
            get { return Provider != null; }
        }

        /// <summary>The provider name before "::", or null.</summary>
        public string Provider { get; }

        public bool IsDriveQualified
        {
            get { return Drive != null; }
        }

        /// <summary>The drive name before ':', or null.</summary>
        public string Drive { get; }

        /// <summary>The parts below the drive root.</summary>
        public string[] ProviderPathParts { get; }

        /// <summary>The parts joined by '\', without qualifiers; "" for the root.</summary>
        public string ProviderPath
        {
            get { return string.Join(SEPARATOR, ProviderPathParts); }
        }

        /// <summary>The path below the drive root; "" for the root.</summary>
        public string Path
        {
            get { return ProviderPath; }
        }

        /// <summary>The number of parts; 0 for the root.</summary>
        public int Level
        {
            get { return ProviderPathParts.Length; }
        }

        /// <summary>
        /// True when the qualifiers are allowed and the path has at most
        /// <paramref name="maxIndex"/> + 1 parts.
        /// </summary>
        public bool IsValid(bool allowDrive, bool allowProvider, int maxIndex)
        {
            return (allowDrive || !IsDriveQualified) && (allowProvider || !IsProviderQualified)
                   && Level <= maxIndex + 1;
        }

        /// <summary>The first <paramref name="level"/> parts after <paramref name="root"/>.</summary>
        public string BuildPath(string root, int level)
        {
            string path = string.Join(SEPARATOR, ProviderPathParts.Take(level));
            if (string.IsNullOrEmpty(root))
                return path;
            return root.TrimEnd(separators) + SEPARATOR + path;
        }

        private string Qualifiers
        {
            get { return (IsProviderQualified ? Provider + "::" : "") + (IsDriveQualified ? Drive + ":" + SEPARATOR : ""); }
        }

        public ShellPath AppendChild(string child)
        {
            return new ShellPath(Qualifiers + BuildPath(null, Level) + SEPARATOR + child);
        }

        /// <summary>The path without its last part, with its qualifiers.</summary>
        public string GetParentPath()
        {
            return Qualifiers + BuildPath(null, Math.Max(0, Level - 1));
        }

        /// <summary>The last part; "" for the root.</summary>
        public string GetChildName()
        {
            return Level == 0 ? "" : ProviderPathParts[Level - 1];
        }
    }
}
