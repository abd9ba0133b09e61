/*
 * Shows a live camera preview on a given SurfaceView and decodes QR codes from its frames with
 * ZXing, passing any decoded text to onBarcodeFound. Surface holder callbacks drive the lifecycle:
 * SurfaceCreated opens the camera and queues frame buffers through InitCamera, SurfaceChanged
 * configures and starts the preview through startPreview, and SurfaceDestroyed releases the camera
 * through Destroy, each posting its work to the main thread. Each frame reaches OnPreviewFrame,
 * which decodes a cropped region, gives the buffer back to the camera and registers itself again
 * for the next frame. The camera field, previewIsRunning and the width and height fields tie these
 * steps together.
 */
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Util;
using Android.Views;
using BralaVel.Resources.Classes.QR_Reader;
using ApxLabs.FastAndroidCamera;
using System;
using Android.Runtime;
using Android.Widget;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.UI_Helper;
using System.IO;
using ZXing;
using System.Timers;
using Xamarin.Essentials;
using Android.App;
using System.Net.Sockets;
using Microsoft.Win32.SafeHandles;
using ZXing.Mobile;
using System.Collections.Generic;
using ZXing.Common;
using Object = Java.Lang.Object;
using ZXing.QrCode.Internal;

namespace BralaVel {
	//	See the file QR_Reader/BarcodeScannerCameraSurface.cs for more information on this class.
    class QrReader : BarcodeScannerCameraSurface, Android.Hardware.Camera.IAutoFocusCallback, INonMarshalingPreviewCallback {
		/// <summary>
		/// Backing store for the camera property; it is null until InitCamera opens a camera and
		/// null again after Destroy, and SurfaceCreated uses that null to decide whether to open
		/// one.
		/// </summary>
		Android.Hardware.Camera	_Camera_;

        /// <summary>
        /// Time of the last autofocus request from OnAutoFocus, starting at construction time; it
        /// limits repeat requests to one per 250 ms.
        /// </summary>
        DateTime LastUtcFocus = DateTime.UtcNow;
        /// <summary>
        /// True between a successful StartPreview and stopPreview; it stops startPreview from
        /// configuring twice, and StartMarshalingCameraPreviewCallback does nothing while it is
        /// false.
        /// </summary>
        bool previewIsRunning = false;

		/// <summary>
		/// Preview frame size chosen in startPreview; OnPreviewFrame uses it to lay out and crop
		/// each frame.
		/// </summary>
		int width;
		int height;

		/// <summary>
		/// QR-only reader, built once and reused for every frame.
		/// </summary>
		ZXing.MultiFormatReader reader;

		/// <summary>
		/// Taken from the device autofocus feature flag and cleared if a one-shot autofocus call
		/// throws; every autofocus method returns early while it is false.
		/// </summary>
		bool canAutoFocus;
		bool canContinuousAutoFocus;

		//	---------------------------------
		public override Android.Hardware.Camera camera {
			get {
				return _Camera_;
			}
			set {
				_Camera_ = value;
			}
		}

		//	---------------------------------
		public QrReader(Android.App.Activity context, Action<string, bool> onBarcodeFound, SurfaceView surfaceView, Action onCameraInitialised, Action onDetectorNotOperational) : base(context, onBarcodeFound, surfaceView, onCameraInitialised, onDetectorNotOperational) {

			// Runs after the base constructor has stored surfaceView, which OnCreate needs.
			OnCreate();
		}

		//	-----------------		OnCreate
		//	---------------------------------
		private void OnCreate() {

			// With only QR_CODE allowed and TryHarder and TryInverted off, each decode attempt
			// does less work per frame.
			ZXing.Mobile.MobileBarcodeScanningOptions	xOptions = new ZXing.Mobile.MobileBarcodeScanningOptions {
				PossibleFormats = new List<ZXing.BarcodeFormat>()
					{
						ZXing.BarcodeFormat.QR_CODE
					},

				UseNativeScanning = true,
				TryHarder = false,
				DelayBetweenAnalyzingFrames = 5,
				DelayBetweenContinuousScans = 5,
				InitialDelayBeforeAnalyzingFrames = 5,
				TryInverted = false,
			};
			
			reader = xOptions.BuildMultiFormatReader();

			// Registering this object makes the holder call SurfaceCreated, SurfaceChanged and
			// SurfaceDestroyed, which drive the camera lifecycle.
			surfaceView.Holder.AddCallback(this);
			surfaceView.Holder.SetType(SurfaceType.PushBuffers);

		}

		//	---------------------------------
		public override void SurfaceCreated(ISurfaceHolder holder) {

			// The camera is opened only when none is held, so a repeated creation call does not
			// open a second one.
			if (camera == null)
				this.InitCamera(holder);
		}

		//	---------------------------------
		public void InitCamera(ISurfaceHolder holder) {

			//	From https://forums.xamarin.com/discussion/86530/how-to-run-a-method-on-main-thread-in-xamarin-forms

			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Without permission, a request is started and nothing is opened; the camera stays
				// null, so startPreview will not start a preview.
				if (!CameraHelper.CameraPermissionGranted(context)) {
					CameraHelper.RequestCameraPermission(context, context.FindViewById(2131296383));
					return;
				}

				if (camera != null) {
					try {
						camera.SetPreviewCallback(null);
						camera.Release();
						camera = null;
					}
					catch {
						//  Do nothing - we are about to re-init the camera
					}
				}

				int numCameras = Android.Hardware.Camera.NumberOfCameras;
                Android.Util.Log.Info("BRALAVEL", "Number of cameras = " + numCameras.ToString());

				Android.Hardware.Camera.CameraInfo info = new Android.Hardware.Camera.CameraInfo();
				for (int cameraNo = 0; cameraNo < numCameras; cameraNo++) {
					Android.Hardware.Camera.GetCameraInfo(cameraNo, info);
					Android.Util.Log.Info("BRALAVEL", "Camera info[" + cameraNo.ToString() + "]: " + info.Orientation.ToString());
				}

				// The camera chosen by UserInterface.cameraId is tried first and camera 1 second;
				// if both fail, the method returns below without calling onCameraInitialised.
				try {
					camera = Android.Hardware.Camera.Open(UserInterface.cameraId);
				}
				catch (System.Exception x) {
                    ErrorLogging.SendError(x, false);
					Toast.MakeText(context, "Failed to open primary camera", ToastLength.Long).Show();
					Android.Util.Log.Error("BRALAVEL", "Failed to open primary camera.");

					try {
						if (camera == null) {
							camera = Android.Hardware.Camera.Open(1);
						}
                        Android.Util.Log.Info("BRALAVEL", "Was able to open secondary camera.");
					}
					catch (System.Exception y) {
                        ErrorLogging.SendError(y, false);
						Toast.MakeText(context, "Failed to open secondary camera", ToastLength.Long).Show();
						Android.Util.Log.Error("BRALAVEL", "Failed to open secondary camera");
					}
				}

				if (camera == null) {
					return;
				}

				// Frames are drawn to the holder's surface once startPreview starts the preview.
				camera.SetPreviewDisplay(holder);

				var parameters = camera.GetParameters();

				var previewSize = parameters.PreviewSize;
				// Bytes per frame from the current size and format; for example 640 x 480 at 12
				// bits per pixel gives 640 * 480 * 12 / 8 = 460800 bytes.
				var bufferSize = (previewSize.Width * previewSize.Height * ImageFormat.GetBitsPerPixel(parameters.PreviewFormat)) / 8;

				var bufferCount = 5; // Room for 5 frames

				// Five buffers let the camera fill new frames while one is being decoded;
				// OnPreviewFrame hands each buffer back after use.
				for (uint i = 0; i < bufferCount; i++) {
					camera.AddCallbackBuffer(new FastJavaByteArray(bufferSize));
				}

				onCameraInitialised?.Invoke();
			});
		}

		//	---------------------------------
		public override void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int w, int h) {

			// Every surface change calls startPreview, which ignores the call while a preview is
			// already running.
			startPreview();
			return;
		}

		//	---------------------------------
		public void startPreview() {

			//		From https://forums.xamarin.com/discussion/86530/how-to-run-a-method-on-main-thread-in-xamarin-forms

			MainThread.BeginInvokeOnMainThread(() =>
			{
				if (!previewIsRunning && camera != null) {
					//	------------

					if (camera == null)
						return;

					Android.Hardware.Camera.Parameters parameters;

					//	Call GetParameters here to make sure the camera is running. For problem on Huawei p7 saying
					//	the camera is not locked.
					try {

						parameters = camera.GetParameters();

					}
					catch {

						Toast.MakeText(base.Context, "Camera is in a bad state.", ToastLength.Long).Show();
						return;
					}

					if (parameters == null)
						return;

					width = parameters.PreviewSize.Width;
					height = parameters.PreviewSize.Height;

					try {
						// Only the on-screen preview is rotated; the frame bytes in OnPreviewFrame
						// keep the sensor's orientation, so width and height still describe them.
						camera.SetDisplayOrientation(90);
					}
					catch {
						//	Do nothing. Camera #3 on Samsung S23+ does not support rotation.
					}

					//	Somehow, use of the default preview size caused Motorola phones, primary and
					//	secondary cameras to be at the bottom of the display.

					Android.Hardware.Camera.Size size = CameraHelper.SelectLowestResolutionMatchingDisplayAspectRatio(parameters.SupportedPreviewSizes, DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height);
					parameters.SetPreviewSize(size.Width, size.Height);
					// The chosen size replaces the values read above, so OnPreviewFrame lays out
					// frames at the size the camera is asked to deliver.
					width = size.Width;
					height = size.Height;

					int minFPS = int.MaxValue;
					int maxFPS = 0;

					var fps = parameters.SupportedPreviewFpsRange;
					// A range replaces the current one only if its minimum is lower and its
					// maximum is at least as high: for [15000,15000], [7000,30000], [15000,30000]
					// the first is taken, then the second, and the third fails, giving 7000 to
					// 30000.
					for (int i = 0; i < fps.Count; i++) {

						if (minFPS > fps[i][0] && fps[i][1] >= maxFPS) {
							minFPS = fps[i][0];
							maxFPS = fps[i][1];
						}
					}

					parameters.SetPreviewFpsRange(minFPS, maxFPS);

					// Size and frame rate are applied on their own first, so a device that rejects
					// the focus mode below still keeps them.
					try {

						camera.SetParameters(parameters);
					}
					catch {
						//	Do nothing - this call appears to be optional
					}

					try {

						canAutoFocus = Android.App.Application.Context.PackageManager.HasSystemFeature("android.hardware.camera.autofocus");

						parameters.FocusMode = "continuous-picture";

					}
					catch {
						//	Do nothing - this call appears to be optional
					}

					try {
						camera.SetParameters(parameters);
					}
					catch {
						//	This call appears to be optional
						if (canAutoFocus && camera != null) {
							try {
								camera.AutoFocus(this);
							}
							catch {
								canAutoFocus = false;
							}
						}
					}

					try {
						// previewIsRunning must be true before the callback is registered, since
						// StartMarshalingCameraPreviewCallback does nothing while it is false.
						camera.StartPreview();
						previewIsRunning = true;

						StartMarshalingCameraPreviewCallback();
					}
					catch (Exception) {
						// A failed start leaves previewIsRunning false, so a later SurfaceChanged
						// can try again.
						stopPreview();
						return;
					}
				}
			});
		}

		//	---------------------------------
		public void ResumeAutoFocus() {

			if (canAutoFocus == false)
				return;

			try {
				// Restarts the one-shot focus loop, which OnAutoFocus ends when two callbacks come
				// within 250 ms.
				camera.AutoFocus(this);
			}
			catch {
				// Do nothing. AutoFocus does not ALWAYS work.
			}

		}

        //	---------------------------------
        public void PauseAutoFocus() {

			if (canAutoFocus == false)
				return;
		}

		//	-----------------		SurfaceDestroyed
		//	---------------------------------
		public override void SurfaceDestroyed(ISurfaceHolder holder) {
			// Releasing the camera here sets it to null, so the next SurfaceCreated opens it
			// again.
			Destroy();
		}

		//	---------------------------------
		public void Destroy() {
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// The preview is stopped before the callback is cleared and the camera released;
				// previewIsRunning is reset so a later startPreview can run.
				stopPreview();

				if (camera != null) {
					try {
						camera.SetPreviewCallback(null);
						camera.Release();
						camera = null;
						previewIsRunning = false;
					}
					catch {
					}
				}
			});

		}

		//	---------------------------------
		public void OnPreviewFrame(IntPtr data, Android.Hardware.Camera camera) {

			FastJavaByteArray barcodeImage = null;

			try {
				// Wraps the buffer the camera filled; if wrapping throws, the frame is skipped.
				barcodeImage = new FastJavaByteArray(data, true);

			}
			catch {
				//	Do nothing
			}

			if (barcodeImage == null)
				return;

			using (barcodeImage) {
				ZXing.Result result = null;

				try {
					// For a wide frame the crop removes 80% of the excess width, split over both
					// sides: 640 x 480 gives (640 - 480) / 2 = 80, times 0.8 = 64, so the region
					// starts at x = 64 and is 640 - 128 = 512 wide.
					Rectangle rect = new Rectangle(0, 0, width, height);

					// Make the rectangle a square if camera supplies too wide an image
					if (width > height) {

						var squareWidth = (int)((width - height) / 2 * 0.8);
						rect.X = squareWidth;
						rect.Width = width - squareWidth * 2;
					}
					// PlanarYUVLuminanceSource reads only the Y plane of the copied frame.
					byte[] frameBytes = new byte[barcodeImage.Count];
					// PlanarYUVLuminanceSource takes a managed byte array, so the frame is copied
					// into one.
					barcodeImage.CopyTo(frameBytes, 0);

					// The final false means the image is not mirrored horizontally.
					var binBitmap =	new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(new PlanarYUVLuminanceSource(frameBytes, width, height, rect.Left, rect.Top, rect.Width, rect.Height, false)));			

					//	Version 6642. The QR code must be 3-13 cm (1.2 - 5.2 inches) away from the camera for us to read
					//	it. The strange thing is it is either 3 cms or 13 cms but there is
					//	no intermediate distance.
					result = reader.decodeWithState(binBitmap);

					binBitmap = null;

					if (result != null) {
						// Only non-empty text is reported, with true as the flag.
						if (result?.Text != null && result.Text.Length > 0)
							onBarcodeFound?.Invoke(result.Text, true);
					}
				}

				catch (ReaderException) {
					// ReaderException means no code was found in the frame. The buffer goes back to
					// the camera queue here too.
					camera.AddCallbackBuffer(barcodeImage);
					// Uses the camera passed with the frame, then registers this object again so
					// the next frame arrives here.
					StartMarshalingCameraPreviewCallback();
                    return;
				}
				catch (System.Exception) {
					throw;
				}

				// The buffer goes back to the queue after every decode that doesn't throw, so the
				// pool of five does not run out.
				camera.AddCallbackBuffer(barcodeImage);

			}
			// Runs after the using block has disposed the wrapper, so the next frame is delivered
			// to this method.
			StartMarshalingCameraPreviewCallback();
		}

		//	-----------------		StartMarshalingCameraPreviewCallback
		//	---------------------------------
		public void StartMarshalingCameraPreviewCallback() {

			// Issue: https://github.com/xamarin/xamarin-android/issues/6574#issuecomment-1020230446

			try {
				// The camera is read once into a local, so the null check and the call use the
				// same object.
				if (previewIsRunning) {
					Android.Hardware.Camera xCamera = camera;

					if (xCamera == null) { }
					else
						xCamera.SetNonMarshalingPreviewCallback(this);
				}
			}
			catch {
				//	Do nothing.
			}
		}

		//	-----------------		OnAutoFocus
		//	---------------------------------
		public void OnAutoFocus(bool success, Android.Hardware.Camera camera) {

			if (canAutoFocus == false)
				return;

			// A new request is made only if the last one was more than 250 ms ago, which makes
			// one-shot focusing repeat; a sooner callback requests nothing and the loop stops
			// until ResumeAutoFocus.
			if (LastUtcFocus < DateTime.UtcNow.AddMilliseconds(-250)) {
				try {
					if (camera != null) {
						camera.AutoFocus(this);
						LastUtcFocus = DateTime.UtcNow;
					}
				}
				catch {
					//	Do nothing. The AutoFocus call is a method that tells the camera to focus
				}
			}
		}

		//	---------------------------------
		public void stopPreview() {
			// Acts only on a preview this object started, so a second call, or a call before
			// InitCamera, does nothing.
			if (previewIsRunning && camera != null) {
				camera?.StopPreview();
				previewIsRunning = false;
			}
		}

		//	---------------------------------
		public override void Release() {
		}
	}
}
