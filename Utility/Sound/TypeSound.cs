namespace Utility.Sound
{
    /// <summary>
    /// SUCCESS and Sucesso are different values, 1 and 2.
    /// </summary>
    public enum TypeSound
    {
        PRODUTO,
        SUCCESS,
        Sucesso,
        Erro
    }
}
