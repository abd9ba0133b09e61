/*
 * Runs delegates inline or on a new thread, and runs network work while catching every exception
 * it throws. WebException and SocketException are dropped silently; others go to ErrorLogging.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace com.bralavel.mobile.shared
{
    public static class ExecutionHelpers
    {
        /// <summary>
        /// Performs work, potentially in a new Thread.
        /// </summary>
        internal static void DoWork(bool executeInNewThread, Action work)
        {
            // Each call starts a new thread without joining it, so DoWork returns before work
            // finishes; a null work does nothing.
            if (executeInNewThread)
            {
                new System.Threading.Thread
                (() =>
                {
                    work?.Invoke();
                }).Start();
            }
            else
            {
                work?.Invoke();
            }
        }

        internal static T DoWorkOnTheNetwork<T>(Func<T> work)
        {
            try
            {
                return work.Invoke();
            }
            catch (WebException ex)
            {
                // ignore internet disconnect errors
            }
            catch (SocketException ex)
            {    // ignore internet disconnect errors
            }          
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex);
            }
            // Reached after any caught exception, so default(T) may mean failure or a real result.
            return default(T);
        }

        internal static void DoWorkOnTheNetwork(Action work)
        {
            try
            {
                work.Invoke();
            }
            catch (WebException ex)
            {
                // ignore internet disconnect errors
            }
            catch (SocketException ex)
            {    // ignore internet disconnect errors
            }
            catch (Exception ex)
            {
                ErrorLogging.SendError(ex);
            }
        }
    }
}
