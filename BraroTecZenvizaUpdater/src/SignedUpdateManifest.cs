/*
 * Turns a raw signed envelope into a checked SignedUpdateManifest. TryParseAndVerify reads the
 * envelope, matches its key id, and verifies the RSA signature over the decoded payload bytes
 * before the payload is decoded as text. Parse then fills the fields and applies the guards. The
 * live path also checks expiry and rollback against UpdateState. Every failure comes back as false
 * with a reason in error: exceptions from base64, JSON, crypto, UTF-8 or date parsing are caught
 * and reported in the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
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
        /// <summary>
        /// On the live check, this is compared with the last accepted sequence from UpdateState;
        /// this code does not store it.
        /// </summary>
        internal long Sequence;
        internal string Filename;
        internal long SizeBytes;
        /// <summary>
        /// After Parse succeeds, this holds exactly 64 hex digits in either case.
        /// </summary>
        internal string Sha256;
        internal string DownloadUrl;
        /// <summary>
        /// Both timestamps are parsed as UTC, and a value with an offset is converted to UTC.
        /// </summary>
        internal DateTime ReleasedAtUtc;
        internal DateTime ExpiresAtUtc;
        /// <summary>
        /// Release notes are keyed by language code, matched case-insensitively.
        /// </summary>
        internal Dictionary<string, string> ReleaseNotes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the signed envelope {"key_id", "payload", "signature"}: payload is the base64 of the
    /// UTF-8 manifest JSON, signature the base64 RSA-SHA256 PKCS#1 v1.5 signature over exactly
    /// those payload bytes, made with the key named by key_id.
    /// </summary>
    internal static class ManifestVerifier
    {
        /// <summary>
        /// Parse matches the manifest platform against this value while ignoring case.
        /// </summary>
        internal const string Platform = "windows-x64";

        /// <summary>
        /// The live check also rejects an expired manifest and a sequence below the last accepted
        /// one.
        /// </summary>
        internal static bool TryParseAndVerify(string raw, out SignedUpdateManifest manifest, out string error)
        {
            return TryParseAndVerify(raw, true, Program.KeyId, Program.PublicModulusBase64, Program.PublicExponentBase64, out manifest, out error);
        }

        /// <summary>
        /// For local manifest files: the same checks without expiry and sequence rollback.
        /// </summary>
        internal static bool TryParseAndVerifyForTest(string raw, out SignedUpdateManifest manifest, out string error)
        {
            return TryParseAndVerify(raw, false, Program.KeyId, Program.PublicModulusBase64, Program.PublicExponentBase64, out manifest, out error);
        }

        /// <summary>
        /// The key is passed in as base64 modulus and exponent, so the checks can run against a key
        /// other than Program's. On success, error is empty; on every failure, manifest is null.
        /// </summary>
        internal static bool TryParseAndVerify(string raw, bool live, string keyId, string modulusBase64, string exponentBase64, out SignedUpdateManifest manifest, out string error)
        {
            // This is set before the try, so the catch path also leaves manifest null.
            manifest = null;
            try
            {
                // A JSON array or scalar is not a Dictionary, so the cast yields null and the
                // method returns the envelope error.
                Dictionary<string, object> envelope = new JavaScriptSerializer().DeserializeObject(raw ?? "") as Dictionary<string, object>;
                if (envelope == null) { error = "The manifest is not a signed envelope."; return false; }
                // A missing key_id reads as an empty string through GetString. The match is exact
                // and case-sensitive.
                if (!String.Equals(GetString(envelope, "key_id"), keyId, StringComparison.Ordinal)) { error = "The manifest signature key id is not trusted."; return false; }
                // Malformed base64 throws a FormatException, which the catch turns into a "could
                // not be read" error.
                byte[] payload = Convert.FromBase64String(GetString(envelope, "payload"));
                byte[] signature = Convert.FromBase64String(GetString(envelope, "signature"));
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    RSAParameters key = new RSAParameters();
                    key.Modulus = Convert.FromBase64String(modulusBase64);
                    key.Exponent = Convert.FromBase64String(exponentBase64);
                    rsa.ImportParameters(key);
                    // The signature is checked over the raw payload bytes, so it must run before
                    // any text decoding.
                    if (!rsa.VerifyData(payload, CryptoConfig.MapNameToOID("SHA256"), signature)) { error = "The manifest signature verification failed."; return false; }
                }
                // This decoder throws on invalid UTF-8 bytes instead of substituting replacement
                // characters. When Parse returns null, it has already set error.
                SignedUpdateManifest parsed = Parse(new UTF8Encoding(false, true).GetString(payload), out error);
                if (parsed == null) return false;
                // A manifest whose expiry equals the current time already counts as expired.
                if (live && parsed.ExpiresAtUtc <= DateTime.UtcNow) { error = "The manifest has expired."; return false; }
                // An equal sequence passes and only a lower one fails. For example, if the last
                // accepted sequence is 7, a manifest with 7 passes and one with 6 is rejected.
                if (live && parsed.Sequence < UpdateState.Load().LastAcceptedSequence) { error = "The manifest sequence is below the last accepted sequence."; return false; }
                manifest = parsed;
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = "The manifest could not be read: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Fills a manifest from the verified payload and applies the field guards. Returns null
        /// with the reason in error when a guard fails.
        /// </summary>
        internal static SignedUpdateManifest Parse(string json, out string error)
        {
            // Parse catches nothing, so conversion and date errors reach the caller's catch.
            Dictionary<string, object> values = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            if (values == null) { error = "The manifest payload is not a JSON object."; return null; }
            SignedUpdateManifest m = new SignedUpdateManifest();
            m.Product = GetString(values, "product");
            m.Channel = GetString(values, "channel");
            m.Platform = GetString(values, "platform");
            m.LatestVersion = GetString(values, "latest_version");
            m.MinimumSupportedVersion = GetString(values, "minimum_supported_version");
            // If the mandatory field is absent, this defaults to false.
            m.Mandatory = values.ContainsKey("mandatory") && Convert.ToBoolean(values["mandatory"], CultureInfo.InvariantCulture);
            // If the sequence field is absent, it becomes 0.
            m.Sequence = Convert.ToInt64(values.ContainsKey("sequence") ? values["sequence"] : 0, CultureInfo.InvariantCulture);
            m.Filename = GetString(values, "filename");
            // If size_bytes is absent, it becomes 0, which the size guard below rejects.
            m.SizeBytes = Convert.ToInt64(values.ContainsKey("size_bytes") ? values["size_bytes"] : 0, CultureInfo.InvariantCulture);
            m.Sha256 = GetString(values, "sha256");
            m.DownloadUrl = GetString(values, "download_url");
            // A missing date field becomes an empty string, which DateTime.Parse rejects with an
            // exception.
            m.ReleasedAtUtc = DateTime.Parse(GetString(values, "released_at_utc"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            m.ExpiresAtUtc = DateTime.Parse(GetString(values, "expires_at_utc"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            // A release_notes value that is not a JSON object is ignored. Keys that differ only in
            // case collapse into one entry, and the later one wins.
            Dictionary<string, object> notes = values.ContainsKey("release_notes") ? values["release_notes"] as Dictionary<string, object> : null;
            if (notes != null)
            {
                foreach (KeyValuePair<string, object> note in notes) m.ReleaseNotes[note.Key] = Convert.ToString(note.Value, CultureInfo.InvariantCulture);
            }

            Uri download;
            // The guards run in order and only the first failure is reported.
            error = "";
            if (!String.Equals(m.Product, Program.ProductDisplayName, StringComparison.Ordinal)) error = "The manifest is for another product.";
            else if (!String.Equals(m.Channel, Program.Channel, StringComparison.Ordinal)) error = "The manifest is for another channel.";
            else if (!String.Equals(m.Platform, Platform, StringComparison.OrdinalIgnoreCase)) error = "The manifest is for another platform.";
            else if (!VersionUtil.IsValid(m.LatestVersion)) error = "The manifest version is invalid.";
            else if (!VersionUtil.IsValid(m.MinimumSupportedVersion)) error = "The manifest minimum supported version is invalid.";
            else if (String.IsNullOrWhiteSpace(m.Filename) || m.Filename != Path.GetFileName(m.Filename) || m.Filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || m.Filename.IndexOfAny(new[] { '\\', '/', ':' }) >= 0 || m.Filename.Trim('.').Length == 0) error = "The installer file name is not a plain file name.";
            else if (!Uri.TryCreate(m.DownloadUrl, UriKind.Absolute, out download) || !String.Equals(download.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) error = "The installer download URL is not HTTPS.";
            else if (m.Sha256.Length != 64 || !IsHex(m.Sha256)) error = "The installer SHA-256 is malformed.";
            else if (m.SizeBytes <= 0) error = "The installer size is invalid.";
            // The manifest is returned only when no guard has set error.
            return error.Length == 0 ? m : null;
        }

        /// <summary>
        /// An empty string returns true, because the loop has nothing to reject.
        /// </summary>
        private static bool IsHex(string value)
        {
            foreach (char c in value)
            {
                if (!Uri.IsHexDigit(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// A missing key or a JSON null yields an empty string. Other values are converted to text
        /// with the invariant culture, so a number becomes its digits.
        /// </summary>
        private static string GetString(Dictionary<string, object> values, string name)
        {
            object value;
            return values.TryGetValue(name, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
        }
    }
}
