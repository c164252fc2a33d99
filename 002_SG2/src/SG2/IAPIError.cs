namespace SG2
{
    /// <summary>
    /// What every API error tells: a code such as "token_invalid", a number with more detail,
    /// and whether the server or the client found it.
    /// </summary>
    public interface IAPIError
    {
        string Code { get; }
        long Extra { get; }
        bool IsServerSide { get; }
    }
}
