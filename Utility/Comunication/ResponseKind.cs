namespace Utility.Comunication
{
    public enum ResponseKind
    {
        /// <summary>
        /// This is the zero value, so a MessageResponseException is ERROR unless Kind is set
        /// otherwise.
        /// </summary>
        ERROR
    }
}
