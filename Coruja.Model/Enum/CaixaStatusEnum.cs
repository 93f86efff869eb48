namespace Coruja.Enum
{
    /// <summary>
    /// Steps of the package check; INICIO comes first so that it is the default.
    /// </summary>
    public enum CaixaStatusEnum
    {
        INICIO,
        CONFERENCIA,
        ABRIR,
        BIPAR,
        REBIPAR
    }
}
