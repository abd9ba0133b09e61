/*
 * Reads QR and Data Matrix codes from a live camera preview with Google Mobile Vision and passes
 * each decoded text to the onBarcodeFound callback from the base class. The constructor posts
 * setup to the main thread, which builds the detector and a CameraSource sized by
 * SelectCameraPreviewSize, then registers this object as the surface callback and as the
 * detector's processor. When the preview surface is created, the camera starts if permission is
 * granted; otherwise CameraHelper asks for the permission. SurfaceDestroyed stops the camera,
 * Release frees both objects, and the camera property reaches the CameraSource's private Android
 * camera by reflection.
 */
using UI_Helper = com.bralavel.mobile.shared.UI_Helper;
using System;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Util;
using Android.Graphics;
using BralaVel.Resources.Classes.QR_Reader;
using Xamarin.Essentials;
using Android.Hardware;
using Android.App;
using Android.Views;
using Java.Lang.Reflect;
using com.bralavel.mobile.shared;

namespace BralaVel
{
    class QrReaderGoogleVision : BarcodeScannerCameraSurface, Detector.IProcessor
    {
        public CameraSource cameraSource;
        public BarcodeDetector barcodeDetector;

        public QrReaderGoogleVision(Activity context, Action<string, bool> onBarcodeFound, Android.Views.SurfaceView surfaceView, Action onCameraInitialised, Action onDetectorNotOperational)
                    : base(context, onBarcodeFound, surfaceView, onCameraInitialised, onDetectorNotOperational) 
        {
            OnCreate();
        }

        void OnCreate() 
        {
            // Setup is posted instead of run inline, so cameraSource and barcodeDetector stay null
            // until it runs; the surface callback is added only after both exist.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // set up the detector
                barcodeDetector = new BarcodeDetector.Builder (context)
                    .SetBarcodeFormats (BarcodeFormat.QrCode | BarcodeFormat.DataMatrix)
                    .Build ();

                var detector = new MultiDetector.Builder()
                    .Add(barcodeDetector)
                    .Build();

                var cameraSize = SelectCameraPreviewSize();

                // create the camera source
                cameraSource = new CameraSource.Builder (context, detector)
                    .SetRequestedPreviewSize (cameraSize.Width, cameraSize.Height)
                    .SetFacing(UI_Helper.UserInterface.cameraId == (int)Android.Hardware.CameraFacing.Back ? Android.Gms.Vision.CameraFacing.Back : Android.Gms.Vision.CameraFacing.Front)
                    .SetAutoFocusEnabled (true)
                    .Build ();

                surfaceView.Holder.AddCallback (this);

                barcodeDetector.SetProcessor (this);

                // If the detector is not operational yet, one more check 5 seconds later on a
                // background thread decides whether onDetectorNotOperational is raised.
                if (!barcodeDetector.IsOperational)
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        System.Threading.Thread.Sleep(5000);

                        if (!barcodeDetector.IsOperational)
                        {
                            onDetectorNotOperational?.Invoke();
                        }
                    })).Start();
                }
            });
        }

        public void ReceiveDetections (Detector.Detections detections) 
        {
            SparseArray barcodes = detections.DetectedItems;

            if (barcodes.Size () == 0) 
            {
                return;
            }

            // Every valid barcode in a frame is reported, so a frame with two codes calls
            // onBarcodeFound twice; an exception on one code is logged and the loop goes on.
            for (int i = 0; i < barcodes.Size (); i++) 
            {
                try
                {
                    Barcode barcode = (Barcode)barcodes.ValueAt(i);

                    // check if we have a bad read
                    if (barcode == null || string.IsNullOrEmpty(barcode?.RawValue))
                    {
                        continue;
                    }

                    onBarcodeFound?.Invoke(barcode.RawValue, true);
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex);
                }
            }
        }

        public override void SurfaceCreated (ISurfaceHolder holder) 
        {
            // Without permission the camera is not started here; the request goes through
            // CameraHelper, with the preview as the snackbar's anchor view.
            if (!CameraHelper.CameraPermissionGranted(context))
            {
                CameraHelper.RequestCameraPermission(context, surfaceView);
                return;
            }

            try 
            {
                // onCameraInitialised is raised only once the camera has started.
                cameraSource.Start(surfaceView.Holder);
                onCameraInitialised?.Invoke();
            } 
            catch (Exception ex)
            { 
                ErrorLogging.SendError(ex);
            }
        }

        public override void SurfaceDestroyed (ISurfaceHolder holder) 
        {
            cameraSource.Stop ();
        }

        public override Android.Hardware.Camera camera 
        {
            get 
            {
                // obtain access to the privately hosted camera object
                Java.Lang.Reflect.Field[] fields = cameraSource.Class.GetDeclaredFields ();
                Android.Hardware.Camera result = null;
                try 
                {
                    // Scans every declared field; a field of type android.hardware.Camera is made
                    // accessible and read, and if several match, the last one read wins. Null is
                    // returned when none match or every read fails.
                    foreach (Java.Lang.Reflect.Field field in fields) 
                    {
                        if (field.Type.CanonicalName == "android.hardware.Camera") 
                        {
                            field.Accessible = true;
                            try 
                            {
                                result = (Android.Hardware.Camera)field.Get (cameraSource);
                            } 
                            catch(Exception ex) 
                            {
                                ErrorLogging.SendError(ex);
                            }
                        }
                    }
                } 
                catch (Exception ex) 
                {
                    ErrorLogging.SendError(ex);
                }

                return result;
            }
            set 
            {
                // The camera can only be read, never set.
                throw new NotSupportedException ();
            }
        }

        public override void SurfaceChanged (ISurfaceHolder holder, Android.Graphics.Format format, int w, int h) 
        {
        }

        public override void Release () 
        {
            // Null-conditional because Release may run before the posted setup has built these
            // objects.
            cameraSource?.Release ();
            barcodeDetector?.Release ();
        }
    }
}
