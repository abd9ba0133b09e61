/*
 * Declares a User class that holds only an empty constructor and a nested serializable enum of
 * roles with explicit numeric values.
 */
using System;
using System.Drawing.Text;
using SQLite;

namespace com.bralavel.mobile.shared.DataClasses
{
    public class User
    {
        public User()
        {

        }

        [Serializable]
        public enum RoleType
        {
            AccountAdmin = 0,
            AccountUser = 1,
            TeamLeader = 2,
            Demo = 3,
            Contractor = 4
        }
    }
}
