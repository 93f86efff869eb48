using System.ComponentModel;

namespace Coruja.Enum
{
    /// <summary>
    /// How a scan is counted: one unit, or a whole pack of QtdeEmbalagem units.
    /// </summary>
    public enum TipoEmbalagemEnum
    {
        [Description("Unidade")]
        UNIDADE,
        [Description("Caixa")]
        CAIXA
    }
}
