/*
 * Loads an embedded PNG logo and rejects it unless its SHA-256 hash and its 2920 by 800 pixel size
 * match fixed values. It also draws any image scaled to fit and centered in a rectangle. Load is
 * the only method that reads the resource, and Verify reuses it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace BraroTec.Zenviza.Setup
{
    internal static class InstallerBrandArtwork
    {
        internal const string ResourceName = "BraroTec.Brand.Horizontal.Dark.png";
        private const string ApprovedSha256 = "e64ea643fd7d82e609e37f51b8e55959666e17ca6bdf1c542128973ede85d17c";

        internal static Image Load()
        {
            Assembly assembly = typeof(InstallerBrandArtwork).Assembly;
            // The resource is buffered in memory so the same bytes can be hashed first and then
            // decoded.
            using (Stream source = assembly.GetManifestResourceStream(ResourceName))
            {
                if (source == null)
                    throw new InvalidDataException("BRAND_LOGO_RESOURCE_MISSING");
                using (MemoryStream buffer = new MemoryStream())
                {
                    source.CopyTo(buffer);
                    byte[] bytes = buffer.ToArray();
                    using (SHA256 sha = SHA256.Create())
                    {
                        // The hash bytes are turned into lowercase hex with the dashes removed,
                        // matching the format of the constant.
                        string hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
                        if (hash != ApprovedSha256)
                            throw new InvalidDataException("BRAND_LOGO_RESOURCE_CHANGED");
                    }
                    // CopyTo left the buffer position at its end, so it goes back to zero before
                    // decoding.
                    buffer.Position = 0;
                    using (Image raw = Image.FromStream(buffer))
                    {
                        if (raw.Width != 2920 || raw.Height != 800)
                            throw new InvalidDataException("BRAND_LOGO_DIMENSIONS");
                        // A copy is returned because raw depends on the buffer stream, and these
                        // using blocks dispose both on exit.
                        return new Bitmap(raw);
                    }
                }
            }
        }

        /// <summary>
        /// Any failed check surfaces as an exception thrown by Load, not as a false result.
        /// </summary>
        internal static bool Verify()
        {
            using (Image image = Load())
            {
                return image.Width == 2920 && image.Height == 800;
            }
        }

        internal static void Draw(Graphics graphics, Image image, Rectangle box)
        {
            // The smaller of the two ratios keeps the aspect ratio. A 400 by 200 box gives
            // min(0.137, 0.25), so the 2920 by 800 image draws at about 400 by 110, centered about
            // 45 pixels down.
            float scale = Math.Min((float)box.Width / image.Width, (float)box.Height / image.Height);
            float width = image.Width * scale;
            float height = image.Height * scale;
            RectangleF target = new RectangleF(
                box.X + (box.Width - width) / 2F,
                box.Y + (box.Height - height) / 2F,
                width,
                height);
            // Restore gives back the caller's interpolation and pixel offset settings even if
            // DrawImage throws.
            GraphicsState state = graphics.Save();
            try
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(image, target);
            }
            finally
            {
                graphics.Restore(state);
            }
        }
    }
}
