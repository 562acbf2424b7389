/*
 * Turns handwriting on an ink canvas into a Base64 PNG for a React Native view. After each batch
 * of strokes, the canvas saves every stroke as a GIF, decodes that image and re-encodes it as PNG.
 * It then raises SignatureCaptured. The view manager forwards that string to JavaScript as the
 * Change event and maps the ResetImage command to Clear. A shared counter drops results that a
 * newer stroke or a Clear has made stale.
 */
using Microsoft.ReactNative.Managed;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Input.Inking;
using Windows.UI;
using Windows.UI.Input;
using Windows.Storage.Streams;
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using System.IO;
using Windows.Storage;
using Windows.Foundation;
using System.Collections.Generic;
using System.Numerics;
using Windows.Graphics.Imaging;

namespace EVDERIA {
	public sealed class SignatureCanvas : UserControl {
		public event EventHandler<string> SignatureCaptured;
		InkCanvas myCanvas;
		/// <summary>
		/// Counts the snapshots taken, so that one a later stroke or Clear has made stale is not
		/// reported after it.
		/// </summary>
		int latestCapture;
		public SignatureCanvas() {
			myCanvas = new InkCanvas();
			InkPresenter myInkPresenter = this.myCanvas.InkPresenter;
			myInkPresenter.InputDeviceTypes = Windows.UI.Core.CoreInputDeviceTypes.Pen | Windows.UI.Core.CoreInputDeviceTypes.Mouse | Windows.UI.Core.CoreInputDeviceTypes.Touch;

			InkDrawingAttributes inkDrawingAttributes = myInkPresenter.CopyDefaultDrawingAttributes();
			// Set the Size and Color of the ink stroke.
			inkDrawingAttributes.Color = Colors.Black;

			inkDrawingAttributes.PenTip = PenTipShape.Circle;
			// The 2-by-6 tip is turned 45 degrees, so line width changes with stroke direction.
			inkDrawingAttributes.PenTipTransform = Matrix3x2.CreateRotation((float)(Math.PI / 4));
			inkDrawingAttributes.Size = new Windows.Foundation.Size(2, 6);

			// Apply the ink stroke settings.
			myInkPresenter.UpdateDefaultDrawingAttributes(inkDrawingAttributes);

			// Listen for stroke collection.
			myInkPresenter.StrokesCollected += OnStrokesCollectedHandler;
			this.Content = myCanvas;
		}

		public void Clear() {
			this.myCanvas.InkPresenter.StrokeContainer.Clear();
			// Bumping the counter here makes any snapshot still converting fail the check in the
			// stroke handler, so a cleared signature is not reported afterwards.
			latestCapture++;
		}

		private async Task<string> ConvertToBase64(InMemoryRandomAccessStream stream) {
			// Reads from offset 0 for the whole stream length, whatever the stream's current
			// position.
			var bytes = new byte[stream.Size];
			using DataReader dataReader = new Windows.Storage.Streams.DataReader(stream.GetInputStreamAt(0));
			await dataReader.LoadAsync((uint)stream.Size);
			dataReader.ReadBytes(bytes);
			return Convert.ToBase64String(bytes);
		}

		private async Task<string> ConvertGifToPngBase64(string base64Gif) {
			byte[] b = Convert.FromBase64String(base64Gif);
			using (var gif = new MemoryStream(b, 0, b.Length))
			{
				gif.Write(b, 0, b.Length);
				// The bytes written by SaveAsync are a GIF, so a bitmap decoder can read them.
				// GetSoftwareBitmapAsync takes its first frame.
				var decoder = await BitmapDecoder.CreateAsync(gif.AsRandomAccessStream());
				SoftwareBitmap frame = await decoder.GetSoftwareBitmapAsync();
				var stream = new InMemoryRandomAccessStream();
				try
				{
					var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
					encoder.SetSoftwareBitmap(frame);
					await encoder.FlushAsync();
					byte[] buffer = new byte[stream.Size];
					DataReader dataReader = new Windows.Storage.Streams.DataReader(stream.GetInputStreamAt(0));
					await dataReader.LoadAsync((uint)stream.Size);
					dataReader.ReadBytes(buffer);
					return Convert.ToBase64String(buffer);
				} finally
				{
					// The return value is computed before this runs, so disposing here does not
					// affect it.
					stream.Dispose();
				}
			}
		}
		private async void OnStrokesCollectedHandler(InkPresenter sender, InkStrokesCollectedEventArgs args) {
				// Example: stroke A takes capture 1, and stroke B takes 2 before A finishes. When
				// A completes, 1 != 2, so only B's image is reported.
				var capture = ++latestCapture;
				using var stream = new InMemoryRandomAccessStream();
				// Saves every stroke in the container, not just the new batch, so each image is
				// the full signature.
				await myCanvas.InkPresenter.StrokeContainer.SaveAsync(stream);
			    var gif = await ConvertToBase64(stream);
			var png = await ConvertGifToPngBase64(gif);
			if (capture == latestCapture)
				this.SignatureCaptured?.Invoke(this, png);
		}
	}
	sealed class SignatureCapture : AttributedViewManager<SignatureCanvas> {
		public override string Name => "AxsySignatureCapture";
		public override FrameworkElement CreateView() {
			var view = new SignatureCanvas();
			// Every view this manager creates shares the one handler, which routes by sender.
			view.SignatureCaptured += SignatureCaptured;
			return view;
		}

		[ViewManagerExportedBubblingEventTypeConstant]
		public ViewManagerEvent<SignatureCanvas, string> Change;


		[ViewManagerCommand]
		public void ResetImage(SignatureCanvas signature, IReadOnlyList<object> commandArgs) {
			signature.Clear();
		}
		public void SignatureCaptured(object sender, string signaturePng) {
			var signature= sender as SignatureCanvas;
			// A sender that is not a SignatureCanvas raises nothing.
			if (signature != null)
				Change?.Invoke(signature, signaturePng);
		}
	}
}
