/*
 * Fixed indexes 0 to 3, named for a parameter's type, name, value and direction.
 */
using System;

namespace WelnoVia
{
    public struct zaltevanDatabaseParamType
    {
        public const Int32 C_PARAMTIPO = 0;
        public const Int32 C_PARAMNOMBRE = 1;
        public const Int32 C_PARAMVALOR = 2;
        public const Int32 C_PARAMDIRECCION = 3;
    }
}
