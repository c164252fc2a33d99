/// <summary>
/// Googleの課金に使用するDeveloperPayload項保存用データ
/// </summary>
public class DeveloperPayloadData {

    /// <summary>
    /// サーバから取得する課金情報ID
    /// </summary>
    public string  transactionId;

    /// <summary>
    /// 商品ID
    /// </summary>
    public string  productId;
}
