// Stand-in for Windows.UI.Input.Inking and the InkCanvas: a stroke typed on the console is
// collected as the pen would; saving draws the held strokes with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Input.Inking;

namespace Windows.UI.Input
{
    public enum HoldingState
    {
        Started = 0,
    }
}

namespace Windows.UI.Input.Inking
{
    public enum PenTipShape
    {
        Circle = 0,
    }

    public sealed class InkDrawingAttributes
    {
        public Color Color { get; set; } = Colors.Black;
        public PenTipShape PenTip { get; set; }
        public Matrix3x2 PenTipTransform { get; set; } = Matrix3x2.Identity;
        public Size Size { get; set; } = new Size(2, 2);

        internal InkDrawingAttributes Copy() => (InkDrawingAttributes)MemberwiseClone();
    }

    public sealed class InkStroke
    {
        internal InkStroke(List<Point> points, InkDrawingAttributes drawingAttributes)
        {
            Points = points;
            DrawingAttributes = drawingAttributes;
        }

        internal List<Point> Points { get; }
        internal InkDrawingAttributes DrawingAttributes { get; }
    }

    public sealed class InkStrokesCollectedEventArgs
    {
        /// <summary>
        /// Windows gives these args the collected strokes in a Strokes property; here they carry
        /// nothing.
        /// </summary>
        internal InkStrokesCollectedEventArgs() { }
    }

    public sealed class InkStrokeContainer
    {
        private readonly List<InkStroke> strokes = new List<InkStroke>();

        internal void AddStroke(InkStroke stroke) => strokes.Add(stroke);

        public void Clear() => strokes.Clear();

        /// <summary>
        /// Draws the held strokes into an image just big enough for them and writes it as PNG:
        /// SkiaSharp does not encode GIF, and the decoder reads either.
        /// </summary>
        public IAsyncAction SaveAsync(IRandomAccessStream stream) => AsyncInfo.Run(async _ =>
        {
            var points = strokes.SelectMany(stroke => stroke.Points).DefaultIfEmpty().ToList();
            var margin = (float)strokes.Select(stroke => Math.Max(stroke.DrawingAttributes.Size.Width, stroke.DrawingAttributes.Size.Height)).DefaultIfEmpty(1).Max();
            var left = (float)points.Min(point => point.X) - margin;
            var top = (float)points.Min(point => point.Y) - margin;
            using var bitmap = new SKBitmap((int)Math.Ceiling(points.Max(point => point.X) - left + margin), (int)Math.Ceiling(points.Max(point => point.Y) - top + margin));
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                foreach (var stroke in strokes)
                {
                    var color = stroke.DrawingAttributes.Color;
                    // Only Size.Width sets the line width here, always with round caps; PenTip,
                    // PenTipTransform and Size.Height are ignored, though Windows ink drawing uses
                    // them.
                    using var paint = new SKPaint { Color = new SKColor(color.R, color.G, color.B, color.A), StrokeWidth = (float)stroke.DrawingAttributes.Size.Width, StrokeCap = SKStrokeCap.Round, IsAntialias = true };
                    var path = stroke.Points.Select(point => new SKPoint((float)point.X - left, (float)point.Y - top)).ToArray();
                    canvas.DrawPoints(path.Length == 1 ? SKPointMode.Points : SKPointMode.Polygon, path, paint);
                }
            }
            bitmap.Encode(stream.AsStream(), SKEncodedImageFormat.Png, 100);
        });
    }

    public sealed class InkPresenter
    {
        private InkDrawingAttributes defaultDrawingAttributes = new InkDrawingAttributes();

        public CoreInputDeviceTypes InputDeviceTypes { get; set; } = CoreInputDeviceTypes.Pen;
        public InkStrokeContainer StrokeContainer { get; } = new InkStrokeContainer();

        public event TypedEventHandler<InkPresenter, InkStrokesCollectedEventArgs> StrokesCollected;

        public InkDrawingAttributes CopyDefaultDrawingAttributes() => defaultDrawingAttributes.Copy();

        public void UpdateDefaultDrawingAttributes(InkDrawingAttributes value) => defaultDrawingAttributes = value.Copy();

        internal void Collect(List<Point> points)
        {
            StrokeContainer.AddStroke(new InkStroke(points, defaultDrawingAttributes.Copy()));
            StrokesCollected?.Invoke(this, new InkStrokesCollectedEventArgs());
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public sealed class InkCanvas : FrameworkElement
    {
        public InkPresenter InkPresenter { get; } = new InkPresenter();

        /// <summary>
        /// A "stroke" input with "points": [[x, y], ...] is a stroke drawn on the canvas.
        /// </summary>
        internal override bool OnInput(string input, JObject message)
        {
            if (input != "stroke")
            {
                return base.OnInput(input, message);
            }
            InkPresenter.Collect(message["points"].Select(point => new Point((double)point[0], (double)point[1])).ToList());
            return true;
        }
    }
}
