using System;
using System.ComponentModel;
namespace Talrenia.Common.EFCore
{
    /// <summary>
    /// Utilidades para las claves de las tablas
    /// </summary>
    public static class KeyHelper
    {
        /// <summary>
        /// Convierte un texto al tipo de clave (int, long, Guid...), o null si el texto no es válido
        /// </summary>
        public static TKey? ParseKeyValue<TKey>(string value)
            where TKey : struct, IEquatable<TKey>
        {
            try
            {
                // The converter's invariant form keeps keys independent of the current culture.
                return (TKey?)TypeDescriptor.GetConverter(typeof(TKey)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
