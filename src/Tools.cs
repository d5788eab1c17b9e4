/*
 * Copies DataRow values onto same-named public properties of any object by reflection.
 */
using System;
using System.Data;
using System.Reflection;

namespace Syvirix.WSImagenes
{
    public static class Tools
    {


        /// <summary>
        /// For each column, a property with exactly that name is looked up. Columns with no such
        /// property, or holding DBNull, are skipped, so the target keeps its prior value.
        /// </summary>
        public static void SetPropertiesValues(DataRow dr,object TargetClass)
        {
                // Column names are matched case-sensitively, so a column FAMILIAID does not reach
                // a FamiliaID property.
                foreach (DataColumn oDato in dr.Table.Columns)
                {
                    if (TargetClass.GetType().GetProperty(oDato.ColumnName) != null && dr[oDato.ColumnName] != DBNull.Value)
                    {
                        // Only string, Int16, Int32, Int64, Double, Decimal and Boolean properties
                        // are set; other types such as DateTime, enums or nullables are left
                        // unchanged. Convert throws FormatException or OverflowException when a
                        // value does not fit, for example 70000 into an Int16 property.
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.String))
                        {
                            // A matching property without a public setter makes SetValue throw
                            // ArgumentException.
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass, System.Convert.ToString(dr[oDato.ColumnName]), null);
                        }
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.Int16))
                        {
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass, System.Convert.ToInt16(dr[oDato.ColumnName]), null);
                        }
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.Int32))
                        {
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass, System.Convert.ToInt32(dr[oDato.ColumnName]), null);
                        }
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.Int64))
                        {
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass, System.Convert.ToInt64(dr[oDato.ColumnName]), null);
                        }
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.Double))
                        {
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass,System.Convert.ToDouble(dr[oDato.ColumnName]) , null);
                        }
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.Decimal))
                        {
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass, System.Convert.ToDecimal(dr[oDato.ColumnName]), null);
                        }
                        if (TargetClass.GetType().GetProperty(oDato.ColumnName).PropertyType == typeof(System.Boolean))
                        {
                            TargetClass.GetType().GetProperty(oDato.ColumnName).SetValue(TargetClass, System.Convert.ToBoolean(dr[oDato.ColumnName]), null);
                        }
                    }
                }
  
        }

    }
}
