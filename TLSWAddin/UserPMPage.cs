namespace TLSWAddin
{
    /// <summary>
    /// アドインのプロパティマネージャーページ (SwAddin.AddPMP で作成される)
    /// </summary>
    public class UserPMPage
    {
        private SwAddin userAddin;

        /// <summary>コンストラクタ</summary>
        /// <param name="addin">アドインのオブジェクト</param>
        public UserPMPage(SwAddin addin)
        {
            userAddin = addin;
        }
    }
}
