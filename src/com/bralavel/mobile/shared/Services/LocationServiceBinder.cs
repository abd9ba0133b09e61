/*
 * Binder returned by LocationService.OnBind, so a bound client can reach the running service
 * instance directly. ServiceConnectedEventArgs carries the IBinder that a connection received.
 */
using System;

using Android.OS;

namespace com.bralavel.mobile.shared.Services
{
    [Obsolete]
    public class LocationServiceBinder : Binder
    {
        public LocationServiceBinder(LocationService service)
        {
            this.service = service;
        }

        protected LocationService service;
        public LocationService Service
        {
            get { return service; }
        }

        public bool IsBound { get; set; }
    }

    [Obsolete]
    public class ServiceConnectedEventArgs : EventArgs
    {
        public Android.OS.IBinder Binder { get; set; }
    }
}
