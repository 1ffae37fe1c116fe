using System;
using Microsoft.Win32;
using ObmeLix.Common;

namespace ObmeLix.License
{
    /// <summary>
    /// CADSUPER 保守契約ライセンスとユーザー情報
    /// </summary>
    public static class TelvaNo
    {
        /// <summary>
        /// ユーザー情報をレジストリ(Const.HKCUUserInfo)から読み込みます。
        /// </summary>
        /// <param name="key">値の名前</param>
        /// <returns>値 (未登録なら空文字列)</returns>
        public static string LoadRegistry_UserInfo(string key)
        {
            try
            {
                return Registry.GetValue(Const.HKCUUserInfo, key, string.Empty) as string ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// ユーザー情報をレジストリ(Const.HKCUUserInfo)に保存します。
        /// </summary>
        /// <param name="key">値の名前</param>
        /// <param name="value">値</param>
        public static void SaveRegistry_UserInfo(string key, string value)
        {
            try
            {
                Registry.SetValue(Const.HKCUUserInfo, key, value ?? string.Empty);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
            }
        }

        /// <summary>
        /// CADSUPER 保守契約ライセンス
        /// The maintenance date comes from the licence server and the serial from the IDBox key;
        /// neither exists here, so the server side always refuses: no page URL, no date, no
        /// licence file.
        /// </summary>
        public static class License
        {
            /// <summary> 保守契約期限 </summary>
            public static string CSLicDate
            {
                get { return string.Empty; }
            }

            /// <summary> 保守契約の状態 </summary>
            public static eLicenseStatus CSLicStatus
            {
                get { return eLicenseStatus.eNone; }
            }

            /// <summary>
            /// IDBoxのシリアル番号を取得します。
            /// </summary>
            public static string GetIDBoxSerialNo()
            {
                return ObmeLix.Wrapper.License.GetSerialNumber();
            }

            /// <summary>
            /// ライセンス期限更新ページのURLを取得します。
            /// </summary>
            public static bool GetLicensePageURL(out string pagename, out string errmsg)
            {
                pagename = string.Empty;
                errmsg = "ライセンスサーバーに接続できません。";
                return false;
            }

            /// <summary>
            /// ライセンス期限をライセンスサーバーから取得します。
            /// </summary>
            public static bool Load()
            {
                string pagename, errmsg;
                if (!GetLicensePageURL(out pagename, out errmsg))
                {
                    Error.Message = errmsg;
                    return false;
                }
                return CSLicStatus == eLicenseStatus.eAlive;
            }

            /// <summary>
            /// ライセンスをチェックします。
            /// </summary>
            public static eLicenseType Check(ProductType type)
            {
                if (Activation.ExistDll() && Activation.IsActivated(type)) return eLicenseType.eActivated;
                if (CSLicStatus == eLicenseStatus.eAlive) return eLicenseType.eLicFile;
                return eLicenseType.eNone;
            }
        }
    }
}
