/*
 * The tests' own server objects and callback objects, handed to the library as a
 * program that uses it hands in its own, and the connection that every test starts with.
 */

using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Swup.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test registers its own server and
    /// connects a new client. Tests run one at a time, as the assembly attribute above sets. That
    /// matters because every test listens on the one connector's port, and because ErrorPathTests
    /// replaces the process-wide Console.Error.
    /// </summary>
    public abstract class ConnectedTest : IDisposable
    {
        internal readonly TestServer Server = new TestServer();
        internal readonly ISoftwareUpgradeServer Client;

        protected ConnectedTest()
        {
            // The listener must exist before Connect, or the TCP connection would be refused.
            SoftwareUpgradeServerConnector.RegisterServer(Server);
            Client = SoftwareUpgradeServerConnector.Connect();
        }

        public void Dispose()
        {
            // Runs even when a test has already disconnected Client or unregistered the server.
            SoftwareUpgradeServerConnector.Disconnect(Client);
            SoftwareUpgradeServerConnector.UnregisterServer();
        }
    }

    /// <summary>
    /// The object that the server registers. RegisterClient returns the same TestSession each time,
    /// so all of a test's sessions write into one Log.
    /// </summary>
    internal class TestServer : ISoftwareUpgradeServer
    {
        public readonly TestSettings Settings = new TestSettings();
        public readonly TestSession Session = new TestSession();
        public string SettingsName;

        /// <summary>
        /// Records the name it was asked for, for SettingsRoundTrip to check.
        /// </summary>
        public ISettings GetSettingsServer(string name) { SettingsName = name; return Settings; }
        public IServerSession RegisterClient(string clientName) { Session.Log.Add("RegisterClient " + clientName); return Session; }
    }

    internal class TestSettings : ISettings
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>
        /// The second list in Values is empty, so a zero-length list is also marshalled.
        /// </summary>
        public readonly PossibleValues Possible = new PossibleValues
        {
            SubKeys = { "primary", "secondary" },
            Values = { new List<string> { "on", "off" }, new List<string>() },
        };
        public string PossibleValuesKey;

        /// <summary>
        /// A key that SetSetting never stored throws KeyNotFoundException here on the server side.
        /// </summary>
        public List<SettingItem> GetSetting(List<string> keys) { return keys.Select(key => new SettingItem { Key = key, Value = Values[key] }).ToList(); }
        /// <summary>
        /// A duplicate key overwrites the earlier value instead of failing.
        /// </summary>
        public void SetSetting(List<SettingItem> items) { items.ForEach(item => Values[item.Key] = item.Value); }
        public PossibleValues GetPossibleValues(string key) { PossibleValuesKey = key; return Possible; }
    }

    internal class TestSession : IServerSession
    {
        public readonly List<string> Log = new List<string>();
        public readonly TestBstConfig BstConfig = new TestBstConfig();
        public readonly TestControl Control = new TestControl();
        /// <summary>
        /// The second patch leaves DowngradePossible unset, and the single MS patch sets only the
        /// date parts of InstallDate, so default field values are marshalled too.
        /// </summary>
        public readonly List<InstalledPatch> IxveraPatches = new List<InstalledPatch>
        {
            new InstalledPatch { Id = 1, Name = "base", Version = "6.2.0", InstallDate = new DateTime { Day = 3, Month = 4, Year = 2026, Hour = 5, Minute = 6, Second = 7 }, DowngradePossible = true },
            new InstalledPatch { Id = 2, Name = "fix", Version = "6.2.1", InstallDate = new DateTime { Day = 28, Month = 11, Year = 2026, Hour = 23, Minute = 59, Second = 1 } },
        };
        public readonly List<InstalledPatch> MsPatches = new List<InstalledPatch>
        {
            new InstalledPatch { Id = 4012, Name = "KB4012", Version = "1", InstallDate = new DateTime { Day = 1, Month = 2, Year = 2025 } },
        };
        /// <summary>
        /// Starts as NoBackupPresent; tests change it before a call to steer the result that the
        /// reply callbacks get.
        /// </summary>
        public Result Outcome = Result.NoBackupPresent;
        /// <summary>
        /// Holds the listener a client subscribed, so a test can call it from the server side.
        /// </summary>
        public IRuInstallationNotifications RuListener;

        public void SubscribeRuInstallation(IRuInstallationNotifications listener) { RuListener = listener; }
        public IBstConfig GetBstConfiguration() { return BstConfig; }
        /// <summary>
        /// Calls the reply callbacks before returning and logs "Upgrade returns" last. The log
        /// order therefore shows that the callbacks were done before the server method ended.
        /// </summary>
        public void Upgrade(List<string> upgradePackages, IUpgradeReply reply)
        {
            Log.Add("Upgrade " + string.Join(",", upgradePackages));
            reply.UpgradeProgress(40);
            reply.UpgradeProgress(100);
            reply.UpgradeCompleted(Outcome);
            Log.Add("Upgrade returns");
        }
        public void UpgradeMicrosoftPatch(List<string> upgradePackages, IUpgradeReply reply) { Log.Add("UpgradeMicrosoftPatch " + string.Join(",", upgradePackages)); reply.UpgradeCompleted(Outcome); }
        public bool IsPreviousVersionAvailable() { return true; }
        public string GetPreviousVersionAvailable() { return "6.1.4"; }
        public void DowngradeToPreviousVersion(IUpgradeReply reply) { Log.Add("DowngradeToPreviousVersion"); reply.UpgradeCompleted(Outcome); }
        public void DowngradeMsPatch(int id, IUpgradeReply reply) { Log.Add("DowngradeMsPatch " + id); reply.UpgradeCompleted(Outcome); }
        public bool IsUpgradeActive() { Log.Add("IsUpgradeActive"); return true; }
        public List<InstalledPatch> GetInstalledIxveraPatches() { return IxveraPatches; }
        public List<InstalledPatch> GetInstalledMsPatches() { return MsPatches; }
        public void ResetHansiplast() { Log.Add("ResetHansiplast"); }
        public ISoftwareUpgradeControl GetSoftwareUpgradeControl() { return Control; }
        public void UnregisterClient() { Log.Add("UnregisterClient"); }
    }

    internal class TestBstConfig : IBstConfig
    {
        /// <summary>
        /// The second modification has an empty Description and Enabled left false, so empty
        /// strings and false values are covered.
        /// </summary>
        public readonly List<BstModification> Modifications = new List<BstModification>
        {
            new BstModification { Id = 7, Name = "kiosk", Description = "Locks the desktop", Enabled = true },
            new BstModification { Id = 9, Name = "debug", Description = "" },
        };
        public int EnabledId;

        public List<BstModification> GetAvailableBstModifications() { return Modifications; }
        public void EnableModification(int id, IBstModificationReply reply) { EnabledId = id; reply.EnableModificationResult(true); }
        public void DisableModification(IBstModificationReply reply) { reply.DisableModificationResult(false); }
    }

    /// <summary>
    /// Keeps its state in public fields. HansiPlastConfirm sets Confirmed, which both switches
    /// GetHansiPlastStatus from Recovery to None and makes IsSwupRebootPending true.
    /// </summary>
    internal class TestControl : ISoftwareUpgradeControl
    {
        public bool UsbInstallationDisabled;
        public bool HansiPlastConfirmationEnabled;
        public bool Confirmed;
        public bool UsbBootForced;
        public ISecurityPolicyNotification Listener;

        public void DisableUsbInstallationOnBoot(bool value) { UsbInstallationDisabled = value; }
        public bool IsUsbInstallationOnBootDisabled() { return UsbInstallationDisabled; }
        public void EnableHansiPlastConfirmation(bool value) { HansiPlastConfirmationEnabled = value; }
        public bool IsHansiPlastConfirmationEnabled() { return HansiPlastConfirmationEnabled; }
        public HansiPlastStatus GetHansiPlastStatus() { return Confirmed ? HansiPlastStatus.None : HansiPlastStatus.Recovery; }
        public bool IsSwupRebootPending() { return Confirmed; }
        public void HansiPlastConfirm() { Confirmed = true; }
        public void SubscriberForSecurityPolicyNotifications(ISecurityPolicyNotification listener) { Listener = listener; }
        /// <summary>
        /// Records the call so the test can check the server side, and always reports success.
        /// </summary>
        public bool ForceUsbBoot() { UsbBootForced = true; return true; }
    }

    /// <summary>
    /// The client's callback object for every callback interface: it records what the server calls.
    /// </summary>
    internal class Recorder : IUpgradeReply, IBstModificationReply, IRuInstallationNotifications, ISecurityPolicyNotification
    {
        /// <summary>
        /// The list is passed in, so a test can share Server.Session.Log, to see callbacks in line
        /// with server entries, or give a list of its own.
        /// </summary>
        public readonly List<string> Log;
        /// <summary>
        /// Only the last policy is kept; each notification replaces it rather than appending.
        /// </summary>
        public SecurityPolicyData Policy;

        public Recorder(List<string> log) { Log = log; }

        public void UpgradeProgress(int percentageCompleted) { Log.Add("UpgradeProgress " + percentageCompleted); }
        public void UpgradeCompleted(Result result) { Log.Add("UpgradeCompleted " + result); }
        public void EnableModificationResult(bool succeeded) { Log.Add("EnableModificationResult " + succeeded); }
        public void DisableModificationResult(bool succeeded) { Log.Add("DisableModificationResult " + succeeded); }
        public void RuInstallationStarted(string ruIdent) { Log.Add("RuInstallationStarted " + ruIdent); }
        public void SecurityPolicyEventHandler(SecurityPolicyData data) { Policy = data; }
    }
}
