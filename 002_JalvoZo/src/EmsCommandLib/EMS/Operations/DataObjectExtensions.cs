using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;

namespace EmsCommandLib.EMS.Operations;

/// <summary>
/// These functions work like LINQ - not a replacement, but an alternative in the case
/// where the objects have the same properties and data types.
/// </summary>
public static class DataObjectExtensions
{
    /// <summary>
    /// Copies columns into writable properties of the same name. A DBNull value or a type that does
    /// not match makes SetValue throw.
    /// </summary>
    public static T ToDataObject<T>(this DataRow dataRow) where T : new()
    {
        var dataObject = new T();
        foreach (var property in dataObject.GetType().GetProperties())
        {
            if (property.CanWrite)
            {
                // Missing columns return null from the indexer, so such properties keep their
                // defaults.
                var column = dataRow.Table.Columns[property.Name];
                if (column is not null)
                {
                    var value = dataRow[column];
                    property.SetValue(dataObject, value, null);
                }
            }
        }
        return dataObject;
    }

    /// <summary>
    /// this creates a datatable from an object type - the properties themselves are the columns in the table
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static DataTable ToDataTable<T>()
    {
        var tbl = new DataTable();
        foreach (var property in typeof(T).GetProperties())
        {
            var attrs = property.GetCustomAttributes(typeof(ForeignKeyAttribute), true);
            // Indexers or write-only properties would fail here, since GetMethod is null for
            // write-only properties.
            if (property.CanRead && !property.GetMethod.IsVirtual)
                if (attrs == null || attrs.Length == 0)
                    tbl.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        }
        return tbl;
    }

    /// <summary>
    /// this creates a row from a data object - it copies each property with the same name as a column into the row - other properties are not copied
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="tbl"></param>
    /// <param name="dataObject"></param>
    public static void AddRow<T>(this DataTable tbl, T dataObject)
    {
        var row = tbl.NewRow();
        foreach (var property in typeof(T).GetProperties())
        {
            if (property.CanRead)
            {
                var value = property.GetValue(dataObject, null);
                if (tbl.Columns.Contains(property.Name))
                    row[property.Name] = value ?? DBNull.Value;
            }
        }
        tbl.Rows.Add(row);
    }

    /// <summary>
    /// this creates a datatable and a single row of data based on ANY object
    /// </summary>
    /// <param name="dataObject"></param>
    /// <returns></returns>
    public static DataTable ToDataTable(this object dataObject)
    {
        var type = dataObject.GetType();
        var dt = new DataTable();
        var row = dt.NewRow();
        foreach (var prop in type.GetProperties())
        {
            if (prop.CanRead)
            {
                var val = prop.GetValue(dataObject);
                var col = dt.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                row[col] = val ?? DBNull.Value;
            }
        }
        dt.Rows.Add(row);
        // Marks the row Unchanged so it is not treated as a pending insert.
        dt.AcceptChanges();
        return dt;
    }
}
