/*
 * Connects a desktop program to Windows toast notifications through COM. RegisterAumidAndComServer
 * stores the user model id and writes the per-user LocalServer32 key that lets COM start this
 * executable. RegisterActivator then registers a class factory that hands out a new activator of
 * type T for each request. CreateToastNotifier works only after both calls, because it checks the
 * two static fields they set. When the user clicks a toast, COM calls the activator's Activate,
 * which passes the arguments and input on to the subclass's OnActivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Windows.UI.Notifications;

namespace DSATray.Notifications
{
    /// <summary>
    /// Lets a desktop (Win32) program show toast notifications and be activated by them: it registers the
    /// program's notification activator as a COM server under the program's application user model id.
    /// </summary>
    public static class DesktopNotificationManagerCompat
    {
        private const int CLSCTX_LOCAL_SERVER = 4;
        private const int REGCLS_MULTIPLEUSE = 1;

        private static string _aumid;
        /// <summary>
        /// Set only after CoRegisterClassObject succeeds; together with _aumid it gates
        /// CreateToastNotifier.
        /// </summary>
        private static bool _registeredActivator;

        /// <summary>
        /// Registers the application user model id and the activator's COM server (this executable) for the current user.
        /// </summary>
        public static void RegisterAumidAndComServer<T>(string aumid) where T : NotificationActivator
        {
            if (string.IsNullOrWhiteSpace(aumid))
            {
                throw new ArgumentException("You must provide an AUMID.", nameof(aumid));
            }

            // The id is only kept in memory; the registry write below is for the COM server.
            _aumid = aumid;
            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            // The key is named by the GUID of T, so the server registration and RegisterActivator
            // must use the same activator type.
            using (var key = Registry.CurrentUser.CreateSubKey($@"SOFTWARE\Classes\CLSID\{{{typeof(T).GUID}}}\LocalServer32"))
            {
                // The unnamed default value holds the path in quotes, so a path that contains
                // spaces is still read as one command.
                key.SetValue(null, '"' + exePath + '"');
            }
        }

        /// <summary>
        /// Registers the activator's class factory, so that Windows can call it when a toast is clicked.
        /// </summary>
        public static void RegisterActivator<T>() where T : NotificationActivator, new()
        {
            // A failing HRESULT is thrown as an exception before the flag is set, so
            // CreateToastNotifier keeps refusing to work.
            var result = CoRegisterClassObject(typeof(T).GUID, new NotificationActivatorClassFactory<T>(), CLSCTX_LOCAL_SERVER, REGCLS_MULTIPLEUSE, out _);
            Marshal.ThrowExceptionForHR(result);
            _registeredActivator = true;
        }

        public static ToastNotifier CreateToastNotifier()
        {
            if (_aumid == null || !_registeredActivator)
            {
                throw new InvalidOperationException("Call RegisterAumidAndComServer and RegisterActivator first.");
            }

            return ToastNotificationManager.CreateToastNotifier(_aumid);
        }

        [DllImport("ole32.dll")]
        private static extern int CoRegisterClassObject([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        [ComImport]
        [Guid("00000001-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory
        {
            [PreserveSig]
            int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

            [PreserveSig]
            int LockServer(bool fLock);
        }

        private class NotificationActivatorClassFactory<T> : IClassFactory where T : NotificationActivator, new()
        {
            private const int CLASS_E_NOAGGREGATION = -2147221232;
            private const int E_NOINTERFACE = -2147467262;

            public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
            {
                ppvObject = IntPtr.Zero;
                // Aggregation is refused: a non-null outer object gets CLASS_E_NOAGGREGATION,
                // which COM interop returns to the caller as the HRESULT.
                if (pUnkOuter != IntPtr.Zero)
                {
                    Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
                }

                // Accepts a request for the activator's class id or for IUnknown and returns the
                // callback interface of a new T; any other interface id gets E_NOINTERFACE.
                if (riid == typeof(T).GUID || riid == new Guid("00000000-0000-0000-C000-000000000046"))
                {
                    ppvObject = Marshal.GetComInterfaceForObject(new T(), typeof(NotificationActivator.INotificationActivationCallback));
                }
                else
                {
                    Marshal.ThrowExceptionForHR(E_NOINTERFACE);
                }

                return 0;
            }

            /// <summary>
            /// Lock calls change nothing here, and S_OK is always returned.
            /// </summary>
            public int LockServer(bool fLock)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// The COM object Windows calls when the user clicks one of the program's toast notifications.
    /// </summary>
    public abstract class NotificationActivator : NotificationActivator.INotificationActivationCallback
    {
        public void Activate(string appUserModelId, string invokedArgs, NOTIFICATION_USER_INPUT_DATA[] data, uint dataCount)
        {
            // Reorders the native arguments for OnActivated and wraps the input array; data may be
            // null, which NotificationUserInput turns into an empty set.
            OnActivated(invokedArgs, new NotificationUserInput(data), appUserModelId);
        }

        public abstract void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId);

        [ComImport]
        [Guid("53E31837-6600-4A81-9395-75CFFE746F94")]
        [ComVisible(true)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface INotificationActivationCallback
        {
            /// <summary>
            /// SizeParamIndex 3 tells the marshaller that dataCount holds the length of data.
            /// </summary>
            void Activate(
                [In, MarshalAs(UnmanagedType.LPWStr)] string appUserModelId,
                [In, MarshalAs(UnmanagedType.LPWStr)] string invokedArgs,
                [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] NOTIFICATION_USER_INPUT_DATA[] data,
                [In, MarshalAs(UnmanagedType.U4)] uint dataCount);
        }
    }

    /// <summary>
    /// Sequential layout with two wide-string pointers matches the native structure that Windows
    /// passes to Activate.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct NOTIFICATION_USER_INPUT_DATA
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }

    /// <summary>
    /// What the user entered in a toast notification, by input id.
    /// </summary>
    public class NotificationUserInput : IReadOnlyDictionary<string, string>
    {
        private readonly NOTIFICATION_USER_INPUT_DATA[] _data;

        internal NotificationUserInput(NOTIFICATION_USER_INPUT_DATA[] data)
        {
            _data = data ?? new NOTIFICATION_USER_INPUT_DATA[0];
        }

        /// <summary>
        /// Uses Enumerable.First, so a missing key throws InvalidOperationException rather than
        /// KeyNotFoundException; when keys are duplicated, the first entry wins.
        /// </summary>
        public string this[string key] => _data.First(i => i.Key == key).Value;

        public IEnumerable<string> Keys => _data.Select(i => i.Key);

        public IEnumerable<string> Values => _data.Select(i => i.Value);

        /// <summary>
        /// Counts the entries as given, duplicates included.
        /// </summary>
        public int Count => _data.Length;

        public bool ContainsKey(string key)
        {
            return _data.Any(i => i.Key == key);
        }

        public bool TryGetValue(string key, out string value)
        {
            // For a missing key, FirstOrDefault yields a default struct, so value is null and
            // ContainsKey returns false.
            value = _data.FirstOrDefault(i => i.Key == key).Value;
            return ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _data.Select(i => new KeyValuePair<string, string>(i.Key, i.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
