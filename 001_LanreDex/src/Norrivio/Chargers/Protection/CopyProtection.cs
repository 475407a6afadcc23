/*
 * VerifyKey has an empty body, so calling it has no effect on the program.
 */
namespace Norrivio.Chargers.Protection
{
    public static class CopyProtection
    {
        public static void VerifyKey()
        {
        }

        private static string Dummy()
        {
            return "000000000000";
        }

        private static string Ctr()
        {
            return string.Empty;
        }
    }
}
