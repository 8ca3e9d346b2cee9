/*
 * Outcome codes handed to IUpgradeReply.UpgradeCompleted, eighteen in all; NoError is the zero
 * default, so an unset Result reads as success.
 */
namespace Ixvera.IFace.Swup
{
    public enum Result {
        NoError,
    
        /// <summary>
        /// Differs from NoError only by also asking for a reboot, so callers checking for success
        /// must accept both values.
        /// </summary>
        NoErrorReboot,
    
        NotPresent,
    
        NoUpgradeAvailable,
    
        NetworkError,
    
        ReadError,
    
        WriteError,
    
        WrongProduct,
    
        InvalidFile,
    
        WrongVersion,
    
        NoDowngradePossible,
    
        NoBackupPresent,
    
        UpgradeDowngradeAlreadyRunning,
    
        UpgradeAlreadyInstalled,
    
        UpgradePackagesDoNotMatch,
    
        UpgradePackageMissing,
    
        BstModificationEnabled,
    
        UpgradingIsBlocked,
    }
}
