/*
 * Declares an internal class with no members, visible only inside this assembly.
 */
using System.Security.Cryptography.X509Certificates;

namespace ValraRel.CA.CAInterface.Utils
{
    class CertUtils
    {
    }
}
