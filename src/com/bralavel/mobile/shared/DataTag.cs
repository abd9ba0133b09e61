/*
 * Turns a scanned QR string into a DataTag that holds the raw text, an id derived from it, and the
 * detected format. DataFormat sorts the text into a format by three checks in turn: a site prefix,
 * GUID parsing, then URI scheme. TryParse then derives the id for that format. For the passport
 * format, the id is the _GUID of the one employee whose name matches the decoded passport.
 */
using com.bralavel.mobile.shared.DataClasses;
using com.bralavel.mobile.shared.Extensions_and_Helpers;
using CovidPassportDecoder;
using System;
using System.Text;



namespace com.bralavel.mobile.shared
{
    internal class DataTag
    {
        /// <summary>
        /// rawData keeps the scanned text unchanged, while id is the value TryParse derived from
        /// it.
        /// </summary>
        internal string rawData, id;
        internal formats? format;
        internal DateTime utc = DateTime.UtcNow;

        internal enum formats { Qrl, Guid, VerifiableCredential, NewZealandCovidPassport };

        internal DataTag(string rawData, string id, formats? format)
        {
            this.rawData = rawData;
            this.id = id;
            this.format = format;
        }

        /// <summary>
        /// Returns null for an unrecognised format, for VerifiableCredential (which has no case),
        /// for a passport that decodes to null, and for a passport without exactly one matching
        /// employee.
        /// </summary>
        internal static DataTag TryParse(string raw)
        {
            var format = DataFormat(raw);
           
            Debugging.Log($"QR Code data format: {format}");
            if (format != null)
            {
                switch (format)
                {
                    case formats.Guid:
                        return new DataTag(raw, raw, format);
                    case formats.Qrl:
                        // The prefix with the scheme is removed before the bare prefix, so the
                        // scheme is not left behind; apostrophes are dropped too. Example: that
                        // prefix followed by "abc'" gives id "abc".
                        return new DataTag(raw, raw.Replace("http://qrl.co.nz/", "").Replace("qrl.co.nz/", "").Replace("'", ""), format);
                    case formats.NewZealandCovidPassport:
                        var nzPassport = (CovidPassportNewZealand)CovidPassportDecoder.Decoder.Decode(raw);
                        if (nzPassport != null)
                        {
                            Debugging.Log(nzPassport.FullName);
                            var employee = Employee.Find.ByName(nzPassport.GivenName, nzPassport.FamilyName);
                            // A null list, no match or several matches all give no tag, so an
                            // ambiguous name never yields an arbitrary employee.
                            if (employee?.Count == 1)
                                return new DataTag(raw, employee[0]._GUID, format);
                        }
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks run in order: prefix, GUID, then the lowercased URI scheme. Any exception from
        /// building the URI is swallowed and gives null.
        /// </summary>
        private static DataTag.formats? DataFormat(string raw)
        {
            if (raw.StartsWith("http://qrl.co.nz") || raw.StartsWith("qrl.co.nz"))
                return formats.Qrl;

            if (Guid.TryParse(raw, out var id))
                return formats.Guid;

            try
            {
                var uri = new UriBuilder(raw).Uri;
                if (null != uri)
                {
                    switch (uri.Scheme.ToLower())
                    {
                        case "vc":
                            return formats.VerifiableCredential;
                        case "nzcp":
                            return formats.NewZealandCovidPassport;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
