// Stand-in for Windows.Graphics.Imaging: real decoding (PNG, JPEG, GIF) and PNG encoding with SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public sealed class SoftwareBitmap
    {
        internal SoftwareBitmap(SKBitmap pixels) { Pixels = pixels; }
        internal SKBitmap Pixels { get; }
        public int PixelWidth => Pixels.Width;
        public int PixelHeight => Pixels.Height;
    }

    public sealed class BitmapDecoder
    {
        private readonly SKBitmap bitmap;

        private BitmapDecoder(SKBitmap bitmap) { this.bitmap = bitmap; }

        /// <summary>
        /// Decodes the whole stream from its start (the first frame of a GIF).
        /// </summary>
        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream) => AsyncInfo.Run(async _ =>
        {
            var source = stream.AsStream();
            var bytes = new MemoryStream();
            source.Position = 0;
            source.CopyTo(bytes);
            return new BitmapDecoder(SKBitmap.Decode(bytes.ToArray()) ?? throw new NotSupportedException("No imaging component suitable to complete this operation was found."));
        });

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync() => AsyncInfo.Run(async _ => new SoftwareBitmap(bitmap));
    }

    public sealed class BitmapEncoder
    {
        private readonly Stream stream;
        private SoftwareBitmap bitmap;

        private BitmapEncoder(Stream stream) { this.stream = stream; }

        public static Guid PngEncoderId { get; } = Guid.NewGuid();

        /// <summary>
        /// Every encoder writes PNG, the one format the project's files ask for.
        /// </summary>
        public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream) => AsyncInfo.Run(async _ => new BitmapEncoder(stream.AsStream()));

        public void SetSoftwareBitmap(SoftwareBitmap bitmap) => this.bitmap = bitmap;

        public IAsyncAction FlushAsync() => AsyncInfo.Run(async _ =>
        {
            bitmap.Pixels.Encode(stream, SKEncodedImageFormat.Png, 100);
        });
    }
}
