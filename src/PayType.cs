/// <summary>
/// Payment source, Wallet or Card, numbered from 1 rather than zero.
/// </summary>
public enum PayType
{
    Wallet = 1,
    Card = 2,
}
