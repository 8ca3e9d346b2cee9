/*
 * Device-level controls reached via IServerSession.GetSoftwareUpgradeControl, covering USB
 * installation on boot, HansiPlast confirmation and status, pending reboot checks, forced USB boot
 * and security policy subscription.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    public interface ISoftwareUpgradeControl {
    
        /// <summary>
        /// Each setter taking a bool has a matching Is query that reads the flag back.
        /// </summary>
        void DisableUsbInstallationOnBoot(bool value);
    
        bool IsUsbInstallationOnBootDisabled();
    
        void EnableHansiPlastConfirmation(bool value);
    
        bool IsHansiPlastConfirmationEnabled();
    
        HansiPlastStatus GetHansiPlastStatus();
    
        bool IsSwupRebootPending();
    
        void HansiPlastConfirm();
    
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        void SubscriberForSecurityPolicyNotifications(
            ISecurityPolicyNotification listener);
    
        bool ForceUsbBoot();
    }
}
