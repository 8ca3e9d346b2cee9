/*
 * An example of the library in use: registers an in-memory SWUP server, connects
 * to it as a client and prints what comes back for a settings round trip, an
 * upgrade and the list of BST modifications.
 */

using System;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Swup;

namespace SwupExample
{
    /// <summary>
    /// The server program's own objects: settings, one session and its BST configuration, all in memory.
    /// </summary>
    internal class InMemorySwup : ISoftwareUpgradeServer, ISettings, IServerSession, IBstConfig
    {
        /// <summary>
        /// Holds every setting in memory. GetSetting indexes it directly, so reading a key that was
        /// never set throws KeyNotFoundException rather than returning an empty value.
        /// </summary>
        private readonly Dictionary<string, string> mSettings = new Dictionary<string, string>();
        /// <summary>
        /// GetAvailableBstModifications hands back this same list instance, so a caller that
        /// changes the returned list changes what later calls see.
        /// </summary>
        private readonly List<BstModification> mModifications = new List<BstModification>
        {
            new BstModification { Id = 1, Name = "kiosk", Description = "Locks the desktop", Enabled = true },
            new BstModification { Id = 2, Name = "debug", Description = "Keeps the logs" },
        };

        /// <summary>
        /// The object returns itself for every role, so all settings names, sessions and BST
        /// configurations share this one object's state.
        /// </summary>
        public ISettings GetSettingsServer(string name) { return this; }
        public IServerSession RegisterClient(string clientName) { return this; }

        /// <summary>
        /// Builds one item per requested key in request order, so a key asked for twice is returned
        /// twice.
        /// </summary>
        public List<SettingItem> GetSetting(List<string> keys) { return keys.Select(key => new SettingItem { Key = key, Value = mSettings[key] }).ToList(); }
        /// <summary>
        /// Items are applied in order, so when one key appears more than once the last value wins.
        /// </summary>
        public void SetSetting(List<SettingItem> items) { items.ForEach(item => mSettings[item.Key] = item.Value); }
        public PossibleValues GetPossibleValues(string key) { return new PossibleValues(); }

        public void Upgrade(List<string> upgradePackages, IUpgradeReply reply)
        {
            // Counting from 1 makes the last report exactly 100. With two packages this reports
            // 100*1/2 = 50 and then 100. With three, integer division gives 33, 66 and 100. An
            // empty list reports no progress at all.
            for (int installed = 1; installed <= upgradePackages.Count; installed++)
            {
                reply.UpgradeProgress(100 * installed / upgradePackages.Count);
            }
            // Completion is reported after the loop whatever the package names are.
            reply.UpgradeCompleted(Result.NoError);
        }

        public void UpgradeMicrosoftPatch(List<string> upgradePackages, IUpgradeReply reply) { reply.UpgradeCompleted(Result.NoUpgradeAvailable); }
        public bool IsPreviousVersionAvailable() { return false; }
        public string GetPreviousVersionAvailable() { return ""; }
        public void DowngradeToPreviousVersion(IUpgradeReply reply) { reply.UpgradeCompleted(Result.NoDowngradePossible); }
        public void DowngradeMsPatch(int id, IUpgradeReply reply) { reply.UpgradeCompleted(Result.NoDowngradePossible); }
        public bool IsUpgradeActive() { return false; }
        public List<InstalledPatch> GetInstalledIxveraPatches() { return new List<InstalledPatch>(); }
        public List<InstalledPatch> GetInstalledMsPatches() { return new List<InstalledPatch>(); }
        public void ResetHansiplast() { }
        public void SubscribeRuInstallation(IRuInstallationNotifications listener) { }
        public ISoftwareUpgradeControl GetSoftwareUpgradeControl() { throw new NotSupportedException(); }
        public void UnregisterClient() { }
        public IBstConfig GetBstConfiguration() { return this; }

        public List<BstModification> GetAvailableBstModifications() { return mModifications; }
        /// <summary>
        /// The reply is always called with false, whatever id is given.
        /// </summary>
        public void EnableModification(int id, IBstModificationReply reply) { reply.EnableModificationResult(false); }
        public void DisableModification(IBstModificationReply reply) { reply.DisableModificationResult(false); }
    }

    /// <summary>
    /// The client program's reply object, which the server calls back while the upgrade runs.
    /// </summary>
    internal class PrintingReply : IUpgradeReply
    {
        public void UpgradeProgress(int percentageCompleted) { Console.WriteLine("Upgrade progress: " + percentageCompleted + "%"); }
        public void UpgradeCompleted(Result result) { Console.WriteLine("Upgrade completed: " + result); }
    }

    internal static class Program
    {
        private static void Main()
        {
            SoftwareUpgradeServerConnector.RegisterServer(new InMemorySwup());
            ISoftwareUpgradeServer server = SoftwareUpgradeServerConnector.Connect();

            ISettings settings = server.GetSettingsServer("example");
            // The key is stored before it is read on the next line, because reading an unset key
            // throws.
            settings.SetSetting(new List<SettingItem> { new SettingItem { Key = "language", Value = "sv" } });
            // Each returned SettingItem is printed through Console.WriteLine, which writes its
            // ToString text.
            settings.GetSetting(new List<string> { "language" }).ForEach(Console.WriteLine);

            IServerSession session = server.RegisterClient("example");
            // PrintingReply writes each progress callback and the final result to the console as
            // the server calls them.
            session.Upgrade(new List<string> { "swup-6.2.1.pkg", "swup-data.pkg" }, new PrintingReply());
            session.GetBstConfiguration().GetAvailableBstModifications().ForEach(Console.WriteLine);
            // Teardown runs in the reverse order of setup: the session is unregistered first, then
            // the connection is closed, and the server is unregistered last.
            session.UnregisterClient();

            SoftwareUpgradeServerConnector.Disconnect(server);
            SoftwareUpgradeServerConnector.UnregisterServer();
        }
    }
}
