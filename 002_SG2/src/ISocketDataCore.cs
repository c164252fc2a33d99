/// <summary>
/// ソケット通信 送受信データ
/// </summary>
public interface ISocketDataCore
{
    /// <summary>
    /// メッセージタイプ
    /// </summary>
    SocketDataCore.SocketMessageType MessageType { get; }
}
