namespace Talrenia.Common.Excel
{
    /// <summary>
    /// Marca las clases plantilla cuyas propiedades públicas definen las columnas de una importación
    /// </summary>
    public interface IColumnFormatTemplate
    {
    }
}
