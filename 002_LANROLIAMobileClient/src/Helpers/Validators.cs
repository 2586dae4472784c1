namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Regular expressions the input views check entries against.
    /// </summary>
    public static class Validators
    {
        /// <summary>
        /// A phone number: an optional leading +, then digits that may be grouped by spaces,
        /// dashes, slashes or brackets, starting and ending with a digit, e.g. "+41 79 123 45 67"
        /// or "079/123 45 67". The callers check the minimum length of 6 first.
        /// </summary>
        public const string PhoneNumberRegEx = @"^\+?[0-9][0-9 ()/\-]*[0-9]$";

        /// <summary>
        /// A password: at least 6 characters with at least one letter and one digit.
        /// </summary>
        public const string PasswordRegEx = @"^(?=.*[A-Za-z])(?=.*[0-9]).{6,}$";
    }
}
