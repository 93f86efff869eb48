using System.Linq;

namespace Utility.Extensions
{
    public static class TextExtension
    {
        /// <summary>
        /// A GS1 barcode: digits only, 8, 12, 13 or 14 long, with a right check digit.
        /// </summary>
        public static bool ValidacaoCompleta(this string codigo)
        {
            if (codigo == null || !codigo.All(char.IsDigit))
                return false;
            if (codigo.Length != 8 && codigo.Length != 12 && codigo.Length != 13 && codigo.Length != 14)
                return false;
            return DigitoVerificador(codigo) == codigo[codigo.Length - 1] - '0';
        }

        /// <summary>
        /// An EAN-13 barcode: 13 digits with a right check digit.
        /// </summary>
        public static bool ValidacaoEAN13(string codigo)
        {
            return codigo != null && codigo.Length == 13 && ValidacaoCompleta(codigo);
        }

        /// <summary>
        /// GS1 check digit of all but the last digit: from the right, weights 3 and 1 in turn.
        /// </summary>
        private static int DigitoVerificador(string codigo)
        {
            int soma = 0;
            for (int i = codigo.Length - 2, peso = 3; i >= 0; i--, peso = 4 - peso)
            {
                soma += (codigo[i] - '0') * peso;
            }
            return (10 - soma % 10) % 10;
        }
    }
}
