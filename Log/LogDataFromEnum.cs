namespace Selnevel.AdminTool.Log
{
    /// <summary>
    /// ログ情報はどこから取得したことを定義する列挙体
    /// </summary>
    public enum LogDataFromEnum
    {
        /// <summary>
        /// カメラのRAMから取得
        /// </summary>
        FromCameraRAM = 0,

        /// <summary>
        /// カメラからSDに出力するファイルを取得
        /// </summary>
        FromCameraSD = 1,

        /// <summary>
        /// ローカルのログファイルから取得
        /// </summary>
        FromLocal = 2
    }

}
