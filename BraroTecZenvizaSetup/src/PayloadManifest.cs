/*
 * Plain data holders describe a setup payload: a manifest holds metadata pairs and a keyed set of
 * file entries, each with a relative path, byte size and SHA-256 string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    internal sealed class ManifestEntry
    {
        internal string RelativePath;
        internal long Size;
        internal string Sha256;
    }

    internal sealed class PayloadManifest
    {
        internal Dictionary<string, string> Metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys compare ordinally ignoring case, so "A.dll" and "a.dll" address one entry.
        /// </summary>
        internal Dictionary<string, ManifestEntry> Entries = new Dictionary<string, ManifestEntry>(StringComparer.OrdinalIgnoreCase);
    }
}
