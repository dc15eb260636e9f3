/*
 * Declares VpnHelper, a public class with no members at all.
 */
namespace PelvaTec.Core
{
    public class VpnHelper
    {

    }
}
