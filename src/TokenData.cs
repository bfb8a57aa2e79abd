/*
 * Holds the shared issuer, audience and signing secret for tokens as mutable public static fields.
 */
namespace SharedKernel.Global_Net
{
    public static class TokenData
    {
        public static string issuer = "ApiAuthorization";
        public static string audience = "ApiUsersAuthorized";
        public static string secret = "<token-signing-secret>";
    }
}
