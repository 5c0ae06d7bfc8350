/*
 * Declares five named enum values, implicitly numbered zero through four in order.
 */
using UnityEngine;

namespace rhyme
{
    public enum zenderiaBlendType
    {
        NONE,
        ALPHA,
        COLOR,
        ADD,
        SUB
    }
}
