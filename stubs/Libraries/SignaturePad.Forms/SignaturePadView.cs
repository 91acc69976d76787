// Stands in for SignaturePad.Forms (Xamarin.Controls.SignaturePad.Forms): a pad that keeps the strokes drawn on it and renders them to a PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create("StrokeWidth", typeof(float), typeof(SignaturePadView), 2f);

        readonly List<Point[]> strokes = new List<Point[]>();

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public bool IsBlank => strokes.Count == 0;
        public IEnumerable<IEnumerable<Point>> Strokes => strokes.ToArray();

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        // The phone's finger: a stroke through the given points (pad coordinates); with none, a signature-like scribble.
        public void AddStroke(params Point[] points)
        {
            if (points == null || points.Length == 0)
                points = Enumerable.Range(0, 41).Select(i => new Point(20 + i * 6, 60 + 30 * Math.Sin(i / 3.0))).ToArray();
            strokes.Add(points);
            OnPropertyChanged(nameof(IsBlank));
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            strokes.Clear();
            OnPropertyChanged(nameof(IsBlank));
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        // As on a device, a blank pad gives no image.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var half = Math.Max(StrokeWidth, 1f) / 2;
            var all = strokes.SelectMany(s => s).ToArray();
            double left = shouldCrop ? all.Min(p => p.X) - half : 0, top = shouldCrop ? all.Min(p => p.Y) - half : 0;
            double right = shouldCrop ? all.Max(p => p.X) + half : Math.Max(Width, all.Max(p => p.X) + half);
            double bottom = shouldCrop ? all.Max(p => p.Y) + half : Math.Max(Height, all.Max(p => p.Y) + half);
            int width = (int)Math.Ceiling(right - left) + 1, height = (int)Math.Ceiling(bottom - top) + 1;
            uint ink = Rgba(StrokeColor, Color.Black), paper = Rgba(BackgroundColor, imageFormat == SignatureImageFormat.Jpeg ? Color.White : Color.Transparent);
            // The bytes are always PNG, even when Jpeg is asked for, where the real pad encodes a
            // JPEG; here the format only picks white rather than transparent as the background
            // fallback.
            var bytes = PngImage.Encode(width, height, (x, y) => Touches(x + left, y + top, half) ? ink : paper);
            return Task.FromResult<Stream>(new MemoryStream(bytes));
        }

        bool Touches(double x, double y, double half)
        {
            foreach (var s in strokes)
                for (var i = 0; i < s.Length; i++)
                {
                    var a = s[i]; var b = s[Math.Min(i + 1, s.Length - 1)];
                    double dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
                    var t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / len));
                    double px = a.X + t * dx - x, py = a.Y + t * dy - y;
                    if (px * px + py * py <= half * half) return true;
                }
            return false;
        }

        static uint Rgba(Color c, Color fallback)
        {
            if (c.IsDefault) c = fallback;
            return (uint)(c.R * 255) << 24 | (uint)(c.G * 255) << 16 | (uint)(c.B * 255) << 8 | (uint)(c.A * 255);
        }
    }
}
