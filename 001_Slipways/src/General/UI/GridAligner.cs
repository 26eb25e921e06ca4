/*
 * Editor-button tool that lines up the cells of child rows into columns. Every GridRow that is not
 * ignored is measured, and each column gets the widest preferred width among its cells. That width
 * is then written to a LayoutElement on every cell of the column. RemoveLayout removes these
 * LayoutElements again from the cells of all direct children.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using Meve.Utilities;

namespace Slipways.General.UI;

public class GridAligner : MonoBehaviour
{
    [Button("Align to grid now")]
    public void AlignToGrid()
    {
        var rows = transform.GetComponentsInChildren<GridRow>()
            .Where(row => !row.ignore)
            .ToArray();
        var rowTransforms = rows
            .Select(row => row.GetComponent<RectTransform>())
            .ToArray();
        // With no usable rows there is nothing to measure, and reading the first row below would
        // fail.
        if (rowTransforms.Length == 0)
        {
            return;
        }
        // The column count comes from the first row, so every other row needs at least that many
        // children, since GetChild(column) is called on each row.
        int columns = rowTransforms[0].childCount;
        var columnWidths = Enumerable
            .Range(0, columns)
            .Select(column => CalculateColumnWidth(rowTransforms, column))
            .ToArray();
        for (int column = 0; column < columns; column++)
        {
            ApplyColumnWidth(rowTransforms, column, columnWidths[column]);
        }
    }

    [Button("Remove layout")]
    public void RemoveLayout()
    {
        // This walks every direct child, whether or not it carries a GridRow or is marked ignore.
        var rows = transform.Cast<RectTransform>().ToArray();
        foreach (var row in rows)
        {
            foreach (RectTransform cell in row)
            {
                cell.GetComponent<LayoutElement>().DestroySafely();
            }
        }
    }

    /// <summary>
    /// A LayoutElement already on a cell takes part in LayoutUtility's preferred-width measurement,
    /// so widths written by an earlier alignment can affect this one.
    /// </summary>
    private float CalculateColumnWidth(
        System.Collections.Generic.IEnumerable<RectTransform> rows, 
        int column)
    {
        return rows
            .Select(row => row.GetChild(column))
            .Cast<RectTransform>()
            .Max(cell => PreferredWidth(cell));
    }

    private void ApplyColumnWidth(
        System.Collections.Generic.IEnumerable<RectTransform> rows, 
        int column, 
        float width)
    {
        foreach (var row in rows)
        {
            var cell = (RectTransform) row.GetChild(column);
            var le = cell.GetComponent<LayoutElement>();
            if (le == null)
            {
                // The element is added only when missing, so an existing one keeps its other
                // settings and only preferredWidth changes.
                le = cell.gameObject.AddComponent<LayoutElement>();
            }
            le.preferredWidth = width;
        }
    }

    private float PreferredWidth(RectTransform cell)
    {
        return LayoutUtility.GetPreferredWidth(cell);
    }
}
