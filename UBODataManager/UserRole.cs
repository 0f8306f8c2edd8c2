/*
 * Lists user roles numbered 1 to 5; zero names no role.
 */
using System;

namespace UBODataManager
{
    #region Enum

    public enum UserRole
    {
        Admin = 1,
        UBOAdmin = 2,
        Authorizer = 3,
        User1 = 4,
        User2 = 5
    }

    #endregion
}
