/*
 * Server error kinds; InternalError is zero and so the default.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum ServerErrorType
    {
        InternalError,
        UnknownError,
        EmailNotConfirmed,
        LoginIncorrect,
    }
}
