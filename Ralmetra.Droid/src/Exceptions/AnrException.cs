/*
 * Exception with a fixed "ANR occured" message and no inner exception.
 */
using System;

namespace Ralmetra.Droid.Exceptions;

public class AnrException : Exception
{
    public AnrException() : base("ANR occured") {
    }
}
