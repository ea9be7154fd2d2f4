/*
 * Provides the updater's support routines: parsing and comparing dotted versions, appending to
 * daily log files, keeping a small JSON state file, and fetching small HTTPS texts. UpdateLog
 * builds its folder from UpdateState.StateDirectory, so logs and state share one per-user
 * directory, and both Load and Save report failures through UpdateLog instead of throwing. Load
 * never throws; any failure gives default values. The Record and Clear methods change only the
 * object in memory, so Save must be called afterwards to keep the change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace BraroTec.Zenviza.Updater
{
    /// <summary>
    /// The texts of one language, filled only by LanguageUtil.Text.
    /// </summary>
    internal sealed class LocalizedUpdateText
    {
        internal string WindowTitle;
        internal string Eyebrow;
        internal string Heading;
        internal string Body;
        internal string PatchUpdate;
        internal string CurrentVersion;
        internal string NewVersion;
        internal string Update;
        internal string Later;
        internal string Exit;
        internal string Downloading;
        internal string Verifying;
        internal string Preparing;
        internal string Cancel;
        internal string DownloadFailed;
        internal string UacCancelled;
        internal string InstallFailed;
        internal string ScopeBadge;
        internal string RailPurpose;
        internal string[] StepLabels;
        internal string DownloadBody;
        internal string PreviewNote;
    }

    /// <summary>
    /// Dotted numeric versions of one to four parts. A missing part counts as 0, so "1.1.9.0"
    /// equals "1.1.9".
    /// </summary>
    internal static class VersionUtil
    {
        internal static bool IsValid(string value)
        {
            // IsValid and Compare share Parse, so any string that IsValid accepts can be passed to
            // Compare without an exception.
            return Parse(value) != null;
        }

        /// <summary>
        /// Negative when left is lower, 0 when equal, positive when higher. Throws FormatException
        /// for a version that IsValid rejects.
        /// </summary>
        internal static int Compare(string left, string right)
        {
            int[] a = Parse(left);
            int[] b = Parse(right);
            // When both arguments are invalid, the message names the left one.
            if (a == null || b == null) throw new FormatException("Invalid version: " + (a == null ? left : right));
            // Parse always returns four slots with zeros for missing parts, so "1.2" against
            // "1.10" compares 2 with 10 as numbers and gives -1, not a text ordering.
            for (int i = 0; i < 4; i++)
            {
                if (a[i] != b[i]) return a[i] < b[i] ? -1 : 1;
            }
            return 0;
        }

        private static int[] Parse(string value)
        {
            if (String.IsNullOrWhiteSpace(value)) return null;
            // Trim applies only to the ends of the whole string, so an inner space such as "1. 2"
            // fails the digit check.
            string[] parts = value.Trim().Split('.');
            // A five-part string such as "1.2.3.4.5" is rejected, not cut to four parts.
            if (parts.Length > 4) return null;
            int[] numbers = new int[4];
            for (int i = 0; i < parts.Length; i++)
            {
                // An empty part from "1..2" or a trailing dot in "1.2." makes the whole version
                // invalid.
                if (parts[i].Length == 0) return null;
                foreach (char c in parts[i])
                {
                    // Only ASCII 0-9 are accepted, so a sign, a space or an exponent such as "1e3"
                    // is rejected.
                    if (c < '0' || c > '9') return null;
                }
                // TryParse still fails on overflow, so a part above 2147483647 makes the version
                // invalid. Leading zeros are allowed, so "1.01" equals "1.1".
                if (!Int32.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i])) return null;
            }
            return numbers;
        }
    }

    /// <summary>
    /// Appends to one file per local day, named update-yyyyMMdd.log, under the state directory's
    /// logs folder. Every error is swallowed so logging never replaces the failure it reports.
    /// </summary>
    internal static class UpdateLog
    {
        internal static void Write(string eventName, string message)
        {
            try
            {
                string directory = Path.Combine(UpdateState.StateDirectory, "logs");
                Directory.CreateDirectory(directory);
                // The file name uses the local date, so a session that runs past midnight writes
                // to two files.
                string path = Path.Combine(directory, "update-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
                // Each entry is the bracketed local timestamp and the event name on one line, then
                // the message, then a blank line, written as UTF-8 without a BOM.
                File.AppendAllText(path,
                    "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "] " + eventName + Environment.NewLine +
                    message + Environment.NewLine + Environment.NewLine,
                    new UTF8Encoding(false));
            }
            catch { }
        }
    }

    /// <summary>
    /// The updater's persistent state, one JSON file in StateDirectory. LastCheckUtc is diagnostic
    /// only; LastAcceptedSequence is the rollback guard the live manifest check reads.
    /// </summary>
    internal sealed class UpdateState
    {
        internal DateTime LastCheckUtc;
        internal long LastAcceptedSequence;
        /// <summary>
        /// Zero together with an empty version means nothing is pending, which is the state
        /// ClearPendingMandatory restores.
        /// </summary>
        internal long PendingMandatorySequence;
        internal string PendingMandatoryVersion = "";

        internal static string StateDirectory
        {
            get
            {
                // The folder is per user and also holds the logs folder that UpdateLog writes to.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraroTec", "Zenviza", "updater");
            }
        }

        private static string StatePath
        {
            get { return Path.Combine(StateDirectory, "update_state.json"); }
        }

        /// <summary>
        /// A missing or unreadable file gives a fresh state, so a damaged file never blocks the
        /// startup check.
        /// </summary>
        internal static UpdateState Load()
        {
            UpdateState state = new UpdateState();
            try
            {
                if (!File.Exists(StatePath)) return state;
                // A JSON object deserializes to a dictionary; any other top-level value, such as
                // an array, fails the cast and leaves a fresh state.
                Dictionary<string, object> values = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(StatePath, Encoding.UTF8)) as Dictionary<string, object>;
                if (values == null) return state;
                object value;
                // Save writes the round-trip "o" format, and this parse reads it back as a UTC
                // value.
                if (values.TryGetValue("last_check_utc", out value)) state.LastCheckUtc = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                // Each key is read on its own, and a missing key keeps its default. If a
                // conversion throws partway, the fields already set stay set, because the catch
                // returns the partly filled state.
                if (values.TryGetValue("last_accepted_sequence", out value)) state.LastAcceptedSequence = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                if (values.TryGetValue("pending_mandatory_sequence", out value)) state.PendingMandatorySequence = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                if (values.TryGetValue("pending_mandatory_version", out value)) state.PendingMandatoryVersion = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                UpdateLog.Write("state-unreadable", ex.Message);
            }
            return state;
        }

        internal void Save()
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                // The round-trip format keeps the full precision and matches the parse in Load.
                values["last_check_utc"] = LastCheckUtc.ToString("o", CultureInfo.InvariantCulture);
                values["last_accepted_sequence"] = LastAcceptedSequence;
                values["pending_mandatory_sequence"] = PendingMandatorySequence;
                values["pending_mandatory_version"] = PendingMandatoryVersion ?? "";
                Directory.CreateDirectory(StateDirectory);
                // The whole file is overwritten. A failure is only logged, so the caller cannot
                // tell whether the state was stored.
                File.WriteAllText(StatePath, new JavaScriptSerializer().Serialize(values), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                UpdateLog.Write("state-save-failed", ex.Message);
            }
        }

        internal void RecordNetworkCheck()
        {
            // Only the object in memory changes; the time is kept only after Save.
            LastCheckUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The stored sequence only ever moves up.
        /// </summary>
        internal void RecordAcceptedSequence(long sequence)
        {
            // For example, a stored 12 stays 12 when 9 is recorded, and becomes 15 when 15 is
            // recorded.
            if (sequence > LastAcceptedSequence) LastAcceptedSequence = sequence;
        }

        internal void RecordPendingMandatory(long sequence, string version)
        {
            // Unlike the accepted sequence, this overwrites any value, even with a lower one.
            PendingMandatorySequence = sequence;
            PendingMandatoryVersion = version ?? "";
        }

        internal void ClearPendingMandatory()
        {
            PendingMandatorySequence = 0;
            PendingMandatoryVersion = "";
        }
    }

    internal static class NetworkClient
    {
        /// <summary>
        /// Fetches a small UTF-8 text over HTTPS. The address after redirects must still be HTTPS,
        /// and a body longer than maxBytes is refused rather than cut.
        /// </summary>
        internal static string DownloadSmallText(string url, int maxBytes)
        {
            // A relative or malformed url makes the Uri constructor throw before any request is
            // sent.
            Uri address = new Uri(url, UriKind.Absolute);
            if (!String.Equals(address.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                throw new WebException("Only HTTPS addresses are allowed.");
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address);
            req.Method = "GET";
            req.UserAgent = "BraroTec-for-Zenviza-Updater/" + Program.UpdaterVersion;
            // Both limits are 15 seconds: one applies to getting the response, the other to each
            // read of the body.
            req.Timeout = 15000;
            req.ReadWriteTimeout = 15000;
            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            {
                // After redirects are followed, ResponseUri holds the final address, so a redirect
                // from HTTPS to HTTP is refused here.
                if (res.ResponseUri == null || !String.Equals(res.ResponseUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                    throw new WebException("The request redirected to a non-HTTPS address.");
                // ContentLength is -1 when the header is missing. That value passes this early
                // check and leaves the limit to the read loop.
                if (res.ContentLength > maxBytes) throw new InvalidDataException("The response is larger than " + maxBytes.ToString(CultureInfo.InvariantCulture) + " bytes.");
                using (Stream input = res.GetResponseStream())
                using (MemoryStream body = new MemoryStream())
                {
                    byte[] buffer = new byte[16384];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        // The size is checked after every write, so at most one 16384-byte buffer
                        // beyond maxBytes is held. With maxBytes 1000, a first read of 1001 bytes
                        // throws at once.
                        if (body.Length > maxBytes) throw new InvalidDataException("The response is larger than " + maxBytes.ToString(CultureInfo.InvariantCulture) + " bytes.");
                    }
                    // The decoder is created to throw on invalid bytes, so malformed UTF-8 raises
                    // an exception instead of being replaced silently.
                    return new UTF8Encoding(false, true).GetString(body.ToArray());
                }
            }
        }
    }
}
