/*
 * Holds six settable string properties with no validation or derived values; CADevice.StartLogin
 * returns this type, and the DefaultCADevice default returns null instead.
 */
using System;

namespace ValraRel.CA.CAInterface.Device
{
    public class UserInfo
    {
        public String UserId
        {
            get;
            set;
        }

        public String Name
        {
            get;set;
        }

        public String IdNo
        {
            get;
            set;
        }

        public String CertId
        {
            get;
            set;
        }

        public String Cert
        {
            get;
            set;
        }

        public String SignPic
        {
            get;
            set;
        }

    }
}
