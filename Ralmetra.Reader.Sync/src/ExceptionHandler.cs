/*
 * Callback signature that receives an exception passed on to a handler.
 */
using System;

namespace Ralmetra.Reader.Sync
{
    public delegate void ExceptionHandler(Exception e);
}
