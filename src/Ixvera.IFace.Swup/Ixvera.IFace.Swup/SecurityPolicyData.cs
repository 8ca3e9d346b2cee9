/*
 * Holds two security policy flags and gives them value equality, text output and binary encoding.
 * BoolMarshaller writes the two booleans in a fixed order, HansiPlastConfirmationEnabled first,
 * and Decode reads them back in the same order.
 */
using System;
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

using M = Ixvera.IFace.Swup.SecurityPolicyDataMarshaller;

namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Class SecurityPolicyData
    // -----------------------------------------------------------------

    public class SecurityPolicyData
    {
        /// <summary>
        /// With no initializer, both flags start false in a newly constructed instance.
        /// </summary>
        public bool HansiPlastConfirmationEnabled { get; set; }

        public bool UsbInstallationOnBootDisabled { get; set; }

        public SecurityPolicyData() { }

        public SecurityPolicyData(SecurityPolicyData orig)
        {
            // simple copy
            HansiPlastConfirmationEnabled = orig.HansiPlastConfirmationEnabled;
            UsbInstallationOnBootDisabled = orig.UsbInstallationOnBootDisabled;
        }

        public override int GetHashCode()
        {
            // Boolean hashes are 1 for true and 0 for false, so the XOR is 1 when exactly one flag
            // is set; (true, true) and (false, false) both hash to 0 yet are not equal.
            int hash = 0;
            hash ^= HansiPlastConfirmationEnabled.GetHashCode();
            hash ^= UsbInstallationOnBootDisabled.GetHashCode();
            return hash;
        }

        public override bool Equals(Object obj)
        {
            return (obj is SecurityPolicyData) && (this == (SecurityPolicyData) obj);
        }

        public static bool operator==(SecurityPolicyData lhs, SecurityPolicyData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // After ReferenceEquals handles identity and null, the result is true only when both
            // flags match; & evaluates both comparisons.
            return true
                & ((lhs.HansiPlastConfirmationEnabled == rhs.HansiPlastConfirmationEnabled) ? true : false)
                & ((lhs.UsbInstallationOnBootDisabled == rhs.UsbInstallationOnBootDisabled) ? true : false);
        }

        public static bool operator!=(SecurityPolicyData lhs, SecurityPolicyData rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            // Example: confirmation enabled and the USB flag false give "SecurityPolicyData;
            // hansi_plast_confirmation_enabled=True; usb_installation_on_boot_disabled=False".
            StringBuilder builder = new StringBuilder();
            builder.Append("SecurityPolicyData");
            builder.Append("; " + "hansi_plast_confirmation_enabled" + "=");
            builder.Append(HansiPlastConfirmationEnabled.ToString());
            builder.Append("; " + "usb_installation_on_boot_disabled" + "=");
            builder.Append(UsbInstallationOnBootDisabled.ToString());
            return builder.ToString();
        }
    }

    public static class SecurityPolicyDataMarshaller
    {
        public static int SizeOf(SecurityPolicyData value)
        {
            // Two BoolMarshaller sizes, in the same order Encode writes the flags.
            int size = 0;
            size += BoolMarshaller.SizeOf(value.HansiPlastConfirmationEnabled);
            size += BoolMarshaller.SizeOf(value.UsbInstallationOnBootDisabled);
            return size;
        }

        public static void Encode(BinaryWriter toSend, SecurityPolicyData item, ConnectionHandler ch)
        {
            BoolMarshaller.Encode(toSend, item.HansiPlastConfirmationEnabled, ch);
            BoolMarshaller.Encode(toSend, item.UsbInstallationOnBootDisabled, ch);
        }

        public static SecurityPolicyData Decode(BinaryReader data, ConnectionHandler ch)
        {
            // Reads the flags in Encode's order; swapping either side would silently exchange the
            // two values.
            return new SecurityPolicyData
            {
                HansiPlastConfirmationEnabled = BoolMarshaller.Decode(data, ch),
                UsbInstallationOnBootDisabled = BoolMarshaller.Decode(data, ch)
            };
        }
    }


} // Namespace Ixvera.IFace.Swup
