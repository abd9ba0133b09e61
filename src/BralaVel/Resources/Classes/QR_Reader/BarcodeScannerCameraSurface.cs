/*
 * Abstract base for a camera-backed barcode scanner drawn on a SurfaceView: it stores the
 * activity, the target view and three callbacks for a subclass, and leaves the camera and the
 * surface lifecycle to that subclass. On top of the abstract camera property it adds flashlight
 * control, checks for flash and a second camera, and a preview-size helper that briefly opens the
 * configured camera.
 */
using System;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Runtime;
using Android.Util;
using Java.Lang;
using Android.Graphics;
using Xamarin.Essentials;
using com.bralavel.mobile.shared;
using com.bralavel.mobile.shared.UI_Helper;

namespace BralaVel.Resources.Classes.QR_Reader {
	
	abstract class BarcodeScannerCameraSurface : SurfaceView, ISurfaceHolderCallback {
		/// <summary>
		/// The QrReader subclass uses this activity for permission requests and toasts.
		/// </summary>
		protected Android.App.Activity context;

		public SurfaceView surfaceView;

        /// <summary>
        /// Receives the decoded text and a flag; QrReader passes true on each successful decode.
        /// </summary>
        public Action<string, bool> onBarcodeFound { get; set; }
        public Action onCameraInitialised { get; set; }
		public Action onDetectorNotOperational { get; set; }

		/// <summary>
		/// The subclass owns the camera; the helpers here read it through this property and treat
		/// null as no open camera.
		/// </summary>
		public abstract Android.Hardware.Camera camera { get; set; }
		
		//	---------------------------------
		public BarcodeScannerCameraSurface(Android.App.Activity context, Action<string, bool> onBarcodeFound, SurfaceView surfaceView, Action onCameraInitialised, Action onDetectorNotOperational) : base(context) {
			this.context = context;
			this.onBarcodeFound = onBarcodeFound;
			this.onCameraInitialised = onCameraInitialised;
			this.surfaceView = surfaceView;
			this.onDetectorNotOperational = onDetectorNotOperational;
		}

		//	---------------------------------
		protected Android.Util.Size SelectCameraPreviewSize() {

			// The display size is what the method returns when the camera can't be opened.
			int width = (int)DeviceDisplay.MainDisplayInfo.Width;
			int height = (int)DeviceDisplay.MainDisplayInfo.Height;

			try {
				// This opens the camera to read its preview sizes and releases it again. If another
				// camera is already open, Open throws, and the method falls back to the display size.
				var openedCamera = Android.Hardware.Camera.Open(UserInterface.cameraId);
				var size = CameraHelper.SelectLowestResolutionMatchingDisplayAspectRatio(openedCamera.GetParameters().SupportedPreviewSizes, width, height);
				openedCamera.Release();
				width = size.Width;
				height = size.Height;

			}
			catch {
			}

			return new Android.Util.Size(width, height);
		}

		//	---------------------------------
		public bool supportsFlashlight {
			get {
				return context.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash);
			}
		}

		//	---------------------------------
		public bool supportsMultipleCameras {
			get {
				try {
					// If reading the count throws, the device is treated as having a single
					// camera.
					if (Android.Hardware.Camera.NumberOfCameras >= 2)
						return true;
				}
				catch {
				}

				return false;
			}
		}

		//	---------------------------------
		public bool SetFlashlight(bool isFlashlightOn) {

			try {
				var localCamera = camera;
				// Read once, so the null check and the later calls use the same camera object.
				if (localCamera == null)
					return false;

				var parameters = localCamera.GetParameters();
				var supportedFlashSettings = parameters.SupportedFlashModes;
				// A null list is treated as no flash, and false is returned without changing
				// parameters.
				if (supportedFlashSettings == null)
					return false;

				parameters.FlashMode = isFlashlightOn ? Android.Hardware.Camera.Parameters.FlashModeTorch : Android.Hardware.Camera.Parameters.FlashModeOff;
				localCamera.SetParameters(parameters);

				// Returns the new torch state: true only when it was switched on, false when
				// turned off or on any failure.
				return isFlashlightOn;
			}
			catch (System.Exception x) {
                ErrorLogging.SendError(x, false);
			}

			return false;
		}

		//	---------------------------------
		public abstract void SurfaceCreated(ISurfaceHolder holder);

		//	---------------------------------
		public abstract void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int w, int h);

		//	---------------------------------
		public abstract void SurfaceDestroyed(ISurfaceHolder holder);

		public abstract void Release();
	}
}
