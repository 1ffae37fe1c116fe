/*
 * Backs the license dialog with user details read from stored user info, along with serial number,
 * expiry and status text taken live from TelvaNo.License. The license values are recomputed on
 * every read and raise no change notice themselves, so the window raises PropertyChanged for them
 * after each license check.
 */
using ObmeLix.License;

namespace ObmeLix.UI.License
{
    public class CSLicenseViewModel : ViewModelBase
    {
        private CSLicenseWindow window = null;

        public CSLicenseViewModel(CSLicenseWindow window)
        {
            this.window = window;

            // Each field is loaded by key from stored user info. MailAddress2 is read from the
            // same "mail" key as MailAddress1, so the confirmation box starts with the saved
            // address.
            CompanyName = TelvaNo.LoadRegistry_UserInfo("company");
            DivisionName = TelvaNo.LoadRegistry_UserInfo("division");
            UserName = TelvaNo.LoadRegistry_UserInfo("name");
            MailAddress1 = TelvaNo.LoadRegistry_UserInfo("mail");
            MailAddress2 = TelvaNo.LoadRegistry_UserInfo("mail");
            PostCode1 = TelvaNo.LoadRegistry_UserInfo("post1");
            PostCode2 = TelvaNo.LoadRegistry_UserInfo("post2");
            Address1 = TelvaNo.LoadRegistry_UserInfo("address1");
            Address2 = TelvaNo.LoadRegistry_UserInfo("address2");
            TelNumber = TelvaNo.LoadRegistry_UserInfo("tel");
            FaxNumber = TelvaNo.LoadRegistry_UserInfo("fax");
        }

        public string CompanyName { get; set; }
        public string DivisionName { get; set; }
        public string UserName { get; set; }
        public string MailAddress1 { get; set; }
        public string MailAddress2 { get; set; }
        public string PostCode1 { get; set; }
        public string PostCode2 { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string TelNumber { get; set; }
        public string FaxNumber { get; set; }
        /// <summary>
        /// Recomputed from TelvaNo.License on each read; bindings update only when the window
        /// raises PropertyChanged("SerialNo").
        /// </summary>
        public string SerialNo
        {
            get
            {
                return TelvaNo.License.GetIDBoxSerialNo();
            }
        }
        public string LicenseDate
        {
            get
            {
                return TelvaNo.License.CSLicDate;
            }
        }
        /// <summary>
        /// A registered license gives a fixed message, and an expired one includes CSLicDate. A
        /// tampered license file gives its own message. Any other status builds a hint from the
        /// current input and always ends with the prompt to press the update button.
        /// </summary>
        public string StatusText
        {
            get
            {
                switch (TelvaNo.License.CSLicStatus)
                {
                    case eLicenseStatus.eAlive: return string.Format("ライセンス登録済みです。");
                    case eLicenseStatus.eDead: return string.Format("ライセンス期限({0})を過ぎています。\nライセンス期限更新ボタンを押してください。", TelvaNo.License.CSLicDate);
                    case eLicenseStatus.eCrack: return "ライセンス期限ファイルが改ざんされています。\nライセンス期限更新ボタンを押してください。";
                    default:
                        string txt = string.Empty;
                        // Any single empty address or contact field adds the user-info prompt. For
                        // example, with only FaxNumber empty and both emails matching, the result
                        // is the prompt line followed by the closing line.
                        if (CompanyName.Length == 0 || DivisionName.Length == 0 || PostCode1.Length == 0 ||
                            PostCode2.Length == 0 || Address1.Length == 0 || Address2.Length == 0 ||
                            TelNumber.Length == 0 || FaxNumber.Length == 0)
                        {
                            txt += "ユーザー情報を入力してください。\n";
                        }
                        if (UserName.Length == 0 || MailAddress1.Length == 0 || MailAddress2.Length == 0)
                        {
                            txt += "「お名前」「メールアドレス」は、必須入力項目です。\n";
                        }
                        // The assignment replaces any earlier hints, so a mismatch shows only this
                        // line plus the closing prompt.
                        if (MailAddress1 != MailAddress2)
                        {
                            txt = "メールアドレスが一致していません。\n";
                        }
                        return txt + "ライセンス期限更新ボタンを押してください。";
                }
            }
        }
    }
}
