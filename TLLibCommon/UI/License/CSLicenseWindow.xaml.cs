/*
 * Runs the license dialog: on load it checks the license, and its update button validates the name
 * and email and registers user details online. It then reloads the license expiry and reports the
 * result of a fresh check. Both paths raise PropertyChanged for the view model's computed license
 * properties in a finally block, so the display refreshes even after an exception. User details
 * are saved locally before upload, so they persist even when the network steps fail.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ServiceProcess;

using ObmeLix.Common;
using ObmeLix.License;

namespace ObmeLix.UI.License
{
    /// <summary>
    /// CSLicenseWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CSLicenseWindow : Window
    {
        public CSLicenseWindow(Window parent)
        {
            InitializeComponent();

            Owner = parent;

            // The view model reads stored user info in its constructor, so the text boxes are
            // filled before the window is shown.
            DataContext = new CSLicenseViewModel(this);
        }

        /// <summary>
        /// Runs a license check on load so that SerialNo, LicenseDate and StatusText have current
        /// values when the property change notices fire in the finally block.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CSLicenseViewModel vm = DataContext as CSLicenseViewModel;
            if (vm == null) return;

            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                //ユーザー情報取得
                TelvaNo.License.Check(ProductType.eSearch);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                Message.ShowError(this, ex);
            }
            finally
            {
                vm.RaisePropertyChanged("SerialNo");
                vm.RaisePropertyChanged("LicenseDate");
                vm.RaisePropertyChanged("StatusText");

                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// 「ライセンス期限更新」ボタンが押されたとき
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CSLicenseViewModel vm = DataContext as CSLicenseViewModel;
            if (vm == null) return;

            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                // Clears the shared error state so that Error.Show below reports only a failure
                // from this click.
                Error.Init();

                //入力チェック
                if (vm.UserName.Length == 0 || vm.MailAddress1.Length == 0 || vm.MailAddress2.Length == 0)
                {
                    Message.ShowError(this, "「お名前」「メールアドレス」は、必須入力項目です。");
                    return;
                }
                if (vm.MailAddress1 != vm.MailAddress2)
                {
                    Message.ShowError(this, "メールアドレスが一致していません。");
                    return;
                }
                // This is only a check that an "@" is present; for example "user@host" passes and
                // "user.host" fails.
                if (vm.MailAddress1.IndexOf('@') < 0)
                {
                    Message.ShowError(this, "メールアドレスの入力形式が正しくありません。\nメールアドレスを正しく入力してください。");
                    return;
                }
                string pagename, errmsg;
                // This runs before RegisterUserInfo so that a missing page URL stops the click
                // with its own message, rather than failing silently inside registration.
                if (!TelvaNo.License.GetLicensePageURL(out pagename, out errmsg))
                {
                    Message.ShowError(this, errmsg);
                    return;
                }

                //ユーザー情報登録
                if (!RegisterUserInfo())
                {
                    //失敗しても、次に進む
                }

                //CADSUPER ライセンス有効期限の取得
                if (!TelvaNo.License.Load())
                {
                    // When the expiry cannot be loaded, the error recorded in Error is shown and
                    // no license check follows.
                    Error.Show(this);
                    return;
                }

                //ライセンスチェック
                switch (TelvaNo.License.Check(ProductType.eSearch))
                {
                    case eLicenseType.eLicFile:
                        Message.ShowInfomation(this, string.Format("CADSUPER 保守契約期限（{0}）を取得しました。", TelvaNo.License.CSLicDate));
                        break;
                    case eLicenseType.eActivated:
                        Message.ShowInfomation(this, string.Format("{0} はすでにアクティベーションされています。\n製品をアンインストールすると、アクティベーションは自動的に解除されます。",
                                                                   Activation.Name(ProductType.eSearch)));
                        break;
                    default:
                        Message.ShowInfomation(this, string.Format("CADSUPER 保守契約期限（{0}）が古いか、または、取得に失敗しました。", TelvaNo.License.CSLicDate));
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                Message.ShowError(this, ex);
            }
            finally
            {
                vm.RaisePropertyChanged("SerialNo");
                vm.RaisePropertyChanged("LicenseDate");
                vm.RaisePropertyChanged("StatusText");

                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// ユーザー情報の登録
        /// </summary>
        private bool RegisterUserInfo()
        {
            // Returns true only when the server's XML confirms both the database entry and the
            // mail send. Registry saving, a missing page URL, a failed download, an unexpected XML
            // shape and exceptions all lead to false. Exceptions are logged and stored in
            // Error.Exception.
            CSLicenseViewModel vm = DataContext as CSLicenseViewModel;
            if (vm == null) return false;

            // Saving happens first, so the entered details are kept locally even when the upload
            // that follows fails.
            SaveRegistry();

            try
            {
                string pagename, errmsg;
                if (!TelvaNo.License.GetLicensePageURL(out pagename, out errmsg))
                {
                    Error.Message = errmsg;
                    return false;
                }

                // Builds the query string field by field, each value URL-encoded as Shift_JIS. The
                // postcode parts are joined with a hyphen, so "123" and "4567" are sent as
                // zip=123-4567.
                pagename += string.Format("?company={0}", UrlEncode(vm.CompanyName));
                pagename += string.Format("&section={0}", UrlEncode(vm.DivisionName));
                pagename += string.Format("&name={0}", UrlEncode(vm.UserName));
                pagename += string.Format("&zip={0}", UrlEncode(string.Format("{0}-{1}", vm.PostCode1, vm.PostCode2)));
                pagename += string.Format("&address={0}", UrlEncode(vm.Address1));
                pagename += string.Format("&address2={0}", UrlEncode(vm.Address2));
                pagename += string.Format("&tel={0}", UrlEncode(vm.TelNumber));
                pagename += string.Format("&fax={0}", UrlEncode(vm.FaxNumber));
                pagename += string.Format("&keyword={0}", UrlEncode(TelvaNo.License.GetIDBoxSerialNo()));
                pagename += string.Format("&email={0}", UrlEncode(vm.MailAddress1));
                pagename += string.Format("&comment={0}", UrlEncode("Update License Date"));

                // GetTempFileName creates an empty temporary file and returns its path; the
                // download writes the response into that file.
                string tmpXmlPath = System.IO.Path.GetTempFileName();
                if (!Common.PathIO.DownloadFile(pagename, tmpXmlPath))
                {
                    //取得に失敗
                    return false;
                }

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With XmlResolver set to null, the document does not fetch external DTDs or
                // entities referenced in the downloaded XML.
                doc.XmlResolver = null;
                doc.Load(tmpXmlPath);
                System.Xml.XmlNode root = doc.DocumentElement;

                // The response must have a root element named License with at least one child;
                // anything else counts as failure.
                if (root == null) return false;
                if (root.Name != "License") return false;
                if (root.ChildNodes.Count == 0) return false;

                bool blnEntryToDB = false;      //DBに登録
                bool blnSendMail = false;       //メール送信

                foreach (System.Xml.XmlNode child in root.ChildNodes)
                {
                    switch (child.Name)
                    {
                        // A flag is true only when the element's text is exactly "0". A missing
                        // element leaves it false, so for example a response with only SendMail=0
                        // returns false.
                        case "EntryToDB":
                            blnEntryToDB = child.InnerText == "0";
                            break;
                        case "SendMail":
                            blnSendMail = child.InnerText == "0";
                            break;
                    }
                }
                // The non-short-circuit & gives the same result here as &&, since both operands
                // are already computed bools.
                return blnEntryToDB & blnSendMail;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                Error.Exception = ex;
                return false;
            }
        }

        /// <summary>
        /// URLエンコード
        /// </summary>
        private string UrlEncode(string str)
        {
            // The Shift_JIS encoding makes each Japanese character become percent-encoded
            // Shift_JIS bytes rather than UTF-8 bytes.
            return System.Web.HttpUtility.UrlEncode(str, System.Text.Encoding.GetEncoding("Shift_JIS"));
        }

        /// <summary>
        /// 全角かどうか
        /// </summary>
        private bool IsZenkaku(string str)
        {
            // Compares the Shift_JIS byte count with twice the character count. For example, "ＡＢ"
            // is 4 bytes for 2 characters, so the result is true. An empty string also returns
            // true, since 0 equals 0.
            return System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(str) == str.Length * 2;
        }

        /// <summary>
        /// 半角かどうか
        /// </summary>
        private bool IsHankaku(string str)
        {
            // Each character must be one Shift_JIS byte. For example, "ABC" is 3 bytes for 3
            // characters, so the result is true; an empty string also returns true.
            return System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(str) == str.Length;
        }

        private void SaveRegistry()
        {
            CSLicenseViewModel vm = DataContext as CSLicenseViewModel;
            if (vm == null) return;

            TelvaNo.SaveRegistry_UserInfo("company", vm.CompanyName);
            TelvaNo.SaveRegistry_UserInfo("division", vm.DivisionName);
            TelvaNo.SaveRegistry_UserInfo("name", vm.UserName);
            // Only MailAddress1 is stored; the confirmation field has no key of its own and is
            // reloaded from "mail".
            TelvaNo.SaveRegistry_UserInfo("mail", vm.MailAddress1);
            TelvaNo.SaveRegistry_UserInfo("post1", vm.PostCode1);
            TelvaNo.SaveRegistry_UserInfo("post2", vm.PostCode2);
            TelvaNo.SaveRegistry_UserInfo("address1", vm.Address1);
            TelvaNo.SaveRegistry_UserInfo("address2", vm.Address2);
            TelvaNo.SaveRegistry_UserInfo("tel", vm.TelNumber);
            TelvaNo.SaveRegistry_UserInfo("fax", vm.FaxNumber);
        }
    }
}
