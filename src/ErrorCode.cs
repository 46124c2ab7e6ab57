/// <summary>
/// Defines integer error codes as compile-time constants in blocks of ten, where each block's first
/// value (10, 20, 30) marks that area's unknown error.
/// </summary>
public class ErrorCode
{
    public const int UNKNOWN_DB_ERROR = 10;
    public const int TIMEOUT = 11;

    public const int UNKNOWN_FB_ERROR = 20;
    public const int FACEBOOK_NOT_LOGGED = 21;
    public const int FACEBOOK_ALREADY_ASSOCIATED = 22;

    public const int FYBER_UNKNOWN_ERROR = 30;
    public const int FYBER_AD_NOT_FINISHED = 31;
    public const int FYBER_AD_NOT_AVAILABLE = 32;
}
