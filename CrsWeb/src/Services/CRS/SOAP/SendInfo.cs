/*
 * Describes one send target and compares instances by value. Equals matches all four properties,
 * comparing SignedEmail byte by byte, and GetHashCode combines the other hashes with the array
 * length so that equal instances hash alike.
 */
using System;

namespace CrsWeb.Services.CRS.SOAP
{
    public class SendInfo : IEquatable<SendInfo>
    {
        public string Edrpou { get; set; }
        public int GateId { get; set; }
        public byte[] SignedEmail { get; set; }
        public string Email { get; set; }

        public bool Equals(SendInfo other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;


            if (Edrpou.Equals(other.Edrpou))
            {
                // Compares content, so two distinct arrays holding the same bytes count as equal.
                if (GateId.Equals(other.GateId) && SignedEmail.AsSpan().SequenceEqual(other.SignedEmail.AsSpan()))
                {
                    return Email.Equals(other.Email);
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            int hEdrpou = Edrpou.GetHashCode();
            int hGateId = GateId.GetHashCode();
            // Uses the length rather than the content. Arrays with equal bytes have equal length,
            // which keeps the hash consistent with Equals, and a null array counts as 0.
            int hSignedDoc = SignedEmail?.Length ?? 0;
            int hEmail = Email.GetHashCode();

            return hEdrpou ^ hGateId ^ hSignedDoc ^ hEmail;
        }
    }
}
