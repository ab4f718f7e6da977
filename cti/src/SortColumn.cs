/*
 * Three sort states for a column, and a callback that receives one of them.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace cti
{
    internal delegate void sort_col(state_col state);

    public enum state_col
    {
        no_sort,
        ascending,
        descending
    }
}
