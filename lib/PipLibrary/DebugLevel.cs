/*
 * Two integer debug levels: 1 for errors and 3 for debug output.
 */
using System;
using System.Collections.Generic;

namespace PipLibrary
{
    public class DebugLevel
    {
        public const int DL_DEBUG = 3;
        public const int DL_ERROR = 1;
    }
}
