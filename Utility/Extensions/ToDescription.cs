using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Utility.Extensions
{
    public static class ToDescription
    {
        /// <summary>
        /// Each value of the enum T with its [Description] text.
        /// </summary>
        public static List<KeyValuePair<int, string>> GetEnumList<T>()
        {
            // Every value needs [Description]; without it, .Description throws
            // NullReferenceException. Unidade = 0 and Caixa = 1 give (0,"Unidade"), (1,"Caixa").
            return System.Enum.GetValues(typeof(T)).Cast<object>()
                .Select(c => new KeyValuePair<int, string>(Convert.ToInt32(c),
                    typeof(T).GetField(c.ToString()).GetCustomAttribute<DescriptionAttribute>().Description))
                .ToList();
        }
    }
}
