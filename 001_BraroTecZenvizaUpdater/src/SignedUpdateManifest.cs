using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace BraroTec.Zenviza.Updater
{
    /// <summary>
    /// Holds the fields of a release manifest that ManifestVerifier fills in after checking it.
    /// </summary>
    internal sealed class SignedUpdateManifest
    {
        internal string Product;
        internal string Channel;
        internal string Platform;
        internal string LatestVersion;
        internal string MinimumSupportedVersion;
        internal bool Mandatory;
        internal long Sequence;
        internal string Filename;
        internal long SizeBytes;
        internal string Sha256;
        internal string DownloadUrl;
        internal DateTime ReleasedAtUtc;
        internal DateTime ExpiresAtUtc;
        /// <summary>
        /// Release notes are keyed by language code, matched case-insensitively.
        /// </summary>
        internal Dictionary<string, string> ReleaseNotes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
