/*
 * Kinds of user; eInvalidUser alone is negative, far from the others.
 */
using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    enum EAeUserType
    {
        eAdmin = 7000,
        eTrusted = 7001,
        eExternal = 8000,
        eInvalidUser = -9000
    };
}
