/*
 * Wraps the native ACTLIC.dll license exports for two product types. Each public method turns a
 * ProductType into its GUID string through the Guid extension and calls the native function with
 * an empty serial number. On any exception it logs the error, shows the message and returns a
 * neutral value: 0, false or an empty string. Start passes both product GUIDs to an external
 * activation step.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ObmeLix.Common;

namespace ObmeLix.License
{
    public static class Activation
    {
        [DllImport("ACTLIC.dll")]
        public static extern bool IsConnected();

        /// <summary>
        /// These private imports marshal strings as UTF-16 with the cdecl convention, and the
        /// ProductType overloads below call them.
        /// </summary>
        [DllImport("ACTLIC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool IsActivated(
            string
                GUID,
            string
                serialnum
            );

        [DllImport("ACTLIC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern ushort GetRemains(
            string
            GUID,
            string
            serialnum
            );

        [DllImport("ACTLIC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern ushort GetRemainsEx(
            string
            GUID,
            string
            serialnum,
            ushort
            maxremain
            );

        [DllImport("ACTLIC.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool GetActivatedSerialNo(
            string
                lpszProductGUID,
            StringBuilder
                lpConsoleTitle,
            uint
                nSize
            );

        /// <summary>
        /// Display name for a product. Any value other than eSearch or eMutex gives an empty
        /// string.
        /// </summary>
        public static String Name(this ProductType type)
        {
            switch (type)
            {
                case ProductType.eSearch:
                    return "SearchManager Pro2 ファイル検索";
                case ProductType.eMutex:
                    return "SearchManager Pro2 ファイル管理";
                default:
                    break;
            }

            return String.Empty;
        }

        /// <summary>
        /// GUID string that identifies a product to the native library and on the activation
        /// command line. An unknown value gives an empty string, which is then passed to the native
        /// calls as it is.
        /// </summary>
        public static String Guid(this ProductType type)
        {
            switch (type)
            {
                case ProductType.eSearch:
                    return "SEARCH-PRODUCT-GUID-PLACEHOLDER";
                case ProductType.eMutex:
                    return "MUTEX-PRODUCT-GUID-PLACEHOLDER";
                default:
                    break;
            }

            return String.Empty;
        }

        /// <summary>
        /// ACTLIC.dllが存在しているか？
        /// </summary>
        public static bool ExistDll()
        {
            // Looks only in Const.InstallDir. An empty combined path and a missing file both give
            // false.
            string checkFilePath = PathIO.CombinePath(Const.InstallDir, "ACTLIC.dll");

            if (string.IsNullOrEmpty(checkFilePath))
                return false;
            else if (!PathIO.ExistsFile(checkFilePath))
                return false;
            else
                return true;
        }

        public static ushort GetRemains(ProductType type)
        {
            try
            {
                // Uses the Ex export with 30 as maxremain. The catch block also returns 0, so
                // callers cannot tell a failure from a zero count.
                return GetRemainsEx(type.Guid(), string.Empty, 30);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return 0;
            }
        }

        public static bool IsActivated(ProductType type)
        {
            try
            {
                return IsActivated(type.Guid(), string.Empty);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// SysNoを取得する
        /// </summary>
        /// <returns>取得成功なら文字列 取得失敗なら文字列は空</returns>
        public static string GetActivatedSerialNo(ProductType type)
        {
            try
            {
                // This check comes first, so a missing library returns an empty string without
                // reaching the exception handler and its error dialog.
                if (!ExistDll())
                    return string.Empty;

                // The buffer holds 32 characters, and its capacity is passed as nSize. A false
                // return and an empty result both give an empty string.
                var sb = new StringBuilder(32);
                if (!GetActivatedSerialNo(type.Guid(), sb, (uint)sb.Capacity))
                    return String.Empty;

                var ret = sb.ToString();
                if (string.IsNullOrEmpty(ret))
                    return string.Empty;

                return ret;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return string.Empty;
            }
        }

        public static bool Start(IntPtr hwnd)
        {
            // The argument reads "/remain 30 " followed by the search GUID and the mutex GUID,
            // separated by spaces. If the call fails, Error.Show is called and false is returned.
            if (!Utility.StartActivation(hwnd ,string.Format("/remain {0} {1} {2}", 30, ProductType.eSearch.Guid(), ProductType.eMutex.Guid())))
            {
                Error.Show();
                return false;
            }
            return true;
        }
    }
}
