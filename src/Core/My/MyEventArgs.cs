/*
 * Generic EventArgs over T with no members of its own.
 */
using System;

namespace SOLLAVO.Core.My
{
    public class MyEventArgs<T> : EventArgs
    {
    }
}
