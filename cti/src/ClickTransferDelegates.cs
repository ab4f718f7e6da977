/*
 * Two callback signatures: one receives an object tag, the other a UInt64.
 */
using System;

namespace cti
{
    public delegate void delegate_on_click(object tag);

    public delegate void delegate_transfer(UInt64 num);
}
