/*
 * Two pages, Advanced and Mobile, that add nothing to the UtilityPage base except their titles.
 */
namespace dotTime.UI.Utilities
{
    public class Advanced : UtilityPage
    {
        public Advanced() : base("Advanced")
        {
        }
    }

    public class Mobile : UtilityPage
    {
        public Mobile() : base("Mobile")
        {
        }
    }
}
