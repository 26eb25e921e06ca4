/*
 * Marks a row for GridAligner; setting ignore excludes the row from it.
 */
using UnityEngine;

namespace Slipways.General.UI;

public class GridRow : MonoBehaviour
{
    public bool ignore;
}
