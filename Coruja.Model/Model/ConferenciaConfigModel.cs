using Coruja.Enum;

namespace Coruja.Model
{
    public class ConferenciaConfigModel
    {
        /// <summary>
        /// Left unset, this holds the enum's zero value, which is Unidade in the tests.
        /// </summary>
        public TipoEmbalagemEnum TipoEmbalagem { get; set; }
    }
}
