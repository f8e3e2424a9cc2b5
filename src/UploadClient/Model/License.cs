/*
 * A plain data holder for a license: name, date, authorisation endpoint and credentials, and the
 * service address and key, with no behavior.
 */
using System;

namespace UploadClient.Model
{
    public class License
    {
        public string LicenseName { get; set; }

        public DateTime LicenseDate { get; set; }

        public string AuthorisationUrl { get; set; }

        public string AuthorisationName { get; set; }

        public string AuthorisationSecret { get; set; }

        public string ServiceUrl { get; set; }

        public string ServiceKey { get; set; }
    }
}
