/*
 * Bit flags for command options; each value is a distinct power of two, so Buffered | NoCache is
 * 5.
 */
using System;

namespace DapperV2
{
    [Flags]
    public enum CommandFlags
    {
        None = 0,
        Buffered = 1,
        Pipelined = 2,
        NoCache = 4
    }
}
