// Stand-in for ApxLabs.FastAndroidCamera: preview frames in callback buffers, handed to the
// app's INonMarshalingPreviewCallback by the device's camera (Hardware.cs).
using System;
using System.Runtime.InteropServices;
using Android.Hardware;

namespace ApxLabs.FastAndroidCamera
{
    public interface INonMarshalingPreviewCallback : Android.Runtime.IJavaObject
    {
        void OnPreviewFrame(IntPtr data, Camera camera);
    }

    public sealed class FastJavaByteArray : Java.Lang.Object
    {
        internal readonly byte[] Bytes;
        public FastJavaByteArray(int length) { Bytes = new byte[length]; }
        /// <summary>
        /// Here handle is a GCHandle of another FastJavaByteArray, sharing its bytes; the library
        /// takes a JNI array reference.
        /// </summary>
        public FastJavaByteArray(IntPtr handle, bool readOnly) { Bytes = ((FastJavaByteArray)GCHandle.FromIntPtr(handle).Target).Bytes; }
        public int Count => Bytes.Length;
        public void CopyTo(byte[] array, int arrayIndex) => Array.Copy(Bytes, 0, array, arrayIndex, Bytes.Length);
    }

    public static class CameraExtensions
    {
        public static void AddCallbackBuffer(this Camera camera, FastJavaByteArray buffer) { lock (camera.Buffers) camera.Buffers.Enqueue(buffer); }
        public static void SetNonMarshalingPreviewCallback(this Camera camera, INonMarshalingPreviewCallback callback) => camera.PreviewCallback = callback;
    }
}
