/*
 * Lists six operation kinds; none is first, so it is the zero default value.
 */
using System;
using static System.String;

namespace Norrivio.Chargers.BackendCommon
{
    public enum OperationEnum
    {
        none,
        constant,
        multiply,
        divide,
        add,
        subtract
    }
}
