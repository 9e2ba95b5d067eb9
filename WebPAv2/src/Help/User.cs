/*
 * Two plain records of a user. User carries the library client number and the permission flags
 * that Login sets. UserApi carries a Guid and has no flags.
 */
using System;

namespace WebPAv2.Help
{
    public class User
    {
        public int IdClient { get; set; } = 0;

        public string Name { get; set; }

        public string Password { get; set; }

        public DateTime LastActivity { get; set; }

        public bool IsAdm { get; set; } = false;

        public bool IsArm { get; set; } = false;

        public bool IsDisarm { get; set; } = false;

        public bool IsPersonal { get; set; } = false;
    }

    public class UserApi
    {
        public int IdClient { get; set; } = 0;

        public string Name { get; set; }

        public string Password { get; set; }

        public string Guid { get; set; }

        public DateTime LastActivity { get; set; }

    }
}
