/*
 * Per-client session returned by ISoftwareUpgradeServer.RegisterClient, offering upgrades,
 * downgrades, patch listings and access to IBstConfig and ISoftwareUpgradeControl. The upgrade and
 * downgrade calls report progress and a Result through an IUpgradeReply rather than a return
 * value, and UnregisterClient ends the session.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface IServerSession {

        void SubscribeRuInstallation(IRuInstallationNotifications listener);
    
        IBstConfig GetBstConfiguration();
    
        void Upgrade(List<string> upgradePackages, IUpgradeReply reply);
    
        void UpgradeMicrosoftPatch(List<string> upgradePackages, IUpgradeReply reply);
    
        bool IsPreviousVersionAvailable();
    
        string GetPreviousVersionAvailable();
    
        void DowngradeToPreviousVersion(IUpgradeReply reply);
    
        /// <summary>
        /// Unlike DowngradeToPreviousVersion, this takes an id to select the patch.
        /// </summary>
        void DowngradeMsPatch(int id, IUpgradeReply reply);
    
        bool IsUpgradeActive();
    
        List<InstalledPatch> GetInstalledIxveraPatches();
    
        List<InstalledPatch> GetInstalledMsPatches();
    
        void ResetHansiplast();
    
        ISoftwareUpgradeControl GetSoftwareUpgradeControl();
    
        void UnregisterClient();
    }
}
