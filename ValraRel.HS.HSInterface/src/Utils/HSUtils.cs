/*
 * Declares an internal utility class in this namespace with no members.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;

namespace ValraRel.HS.HSInterface.Utils
{
    class HSUtils
    {
    }
}
