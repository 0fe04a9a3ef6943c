using System;

namespace dotTime
{
    public static class UserContext
    {
        /// <summary>
        /// The logged-in employee; Guid.Empty before a login.
        /// </summary>
        public static Guid LoggedInUser { get; set; }
    }
}
