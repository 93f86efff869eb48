namespace Utility.Security
{
    public enum CryptProvider
    {
        /// <summary>
        /// The tests build Criptografia with this for login passwords.
        /// </summary>
        DES
    }
}
