/*
 * One test for each job of the library: a client connected with
 * SoftwareUpgradeServerConnector.Connect calls the test's own server through the
 * library's proxies, marshallers and stubs.
 */

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Swup.Tests
{
    /// <summary>
    /// Every test gets a fresh TestServer and a connected Client from ConnectedTest. It then checks
    /// what reached the server objects, mostly through Session.Log, where the order of entries
    /// shows the order of calls and callbacks.
    /// </summary>
    public class JobTests : ConnectedTest
    {
        [Fact]
        public void ServeConnectAndDisconnect()
        {
            ConnectionHandler connection = ((IProxy) Client).GetConnectionHandler();
            Assert.False(connection.IsServer);
            Client.RegisterClient("first");
            SoftwareUpgradeServerConnector.Disconnect(Client);
            // Dispose later disconnects Client again; the handler's Close returns at once when it
            // is already closed.
            Assert.False(connection.IsConnected);

            SoftwareUpgradeServerConnector.UnregisterServer();
            // The same TestServer is registered again, so the second connection's call is logged
            // in the same Session.Log as the first.
            SoftwareUpgradeServerConnector.RegisterServer(Server, true);
            // With a host name, the connection goes to that host instead of straight to loopback.
            ISoftwareUpgradeServer remote = SoftwareUpgradeServerConnector.Connect("localhost");
            remote.RegisterClient("second");
            SoftwareUpgradeServerConnector.Disconnect(remote);

            Assert.Equal(new[] { "RegisterClient first", "RegisterClient second" }, Server.Session.Log);
        }

        [Fact]
        public void SettingsRoundTrip()
        {
            ISettings settings = Client.GetSettingsServer("network");
            var items = new List<SettingItem>
            {
                new SettingItem { Key = "proxy", Value = "none" },
                new SettingItem { Key = "mirror", Value = "päckages" },
            };
            settings.SetSetting(items);

            Assert.Equal("network", Server.SettingsName);
            // The values come back from the dictionary that SetSetting filled on the server, so
            // this checks both directions of the trip.
            Assert.Equal(items, settings.GetSetting(new List<string> { "proxy", "mirror" }));
            PossibleValues possible = settings.GetPossibleValues("proxy");
            Assert.Equal(Server.Settings.Possible, possible);
            // The set holds one entry only if the received value and the server's object hash and
            // compare as equal.
            Assert.Single(new HashSet<PossibleValues> { Server.Settings.Possible, possible });
            Assert.Equal("proxy", Server.Settings.PossibleValuesKey);
        }

        [Fact]
        public void SessionCallsReachTheServer()
        {
            IServerSession session = Client.RegisterClient("installer");
            Assert.True(session.IsUpgradeActive());
            session.ResetHansiplast();
            // The Recorder writes into Server.Session.Log, so the callback's entry falls between
            // the server's own entries.
            session.UpgradeMicrosoftPatch(new List<string> { "KB1", "KB2" }, new Recorder(Server.Session.Log));
            session.UnregisterClient();

            Assert.Equal(new[]
            {
                "RegisterClient installer", "IsUpgradeActive", "ResetHansiplast",
                "UpgradeMicrosoftPatch KB1,KB2", "UpgradeCompleted NoBackupPresent", "UnregisterClient",
            }, Server.Session.Log);
        }

        [Fact]
        public void UpgradeRepliesWhileTheServerRuns()
        {
            IServerSession session = Client.RegisterClient("installer");
            Server.Session.Outcome = Result.NoErrorReboot;
            session.Upgrade(new List<string> { "swup-6.2.1.pkg", "swup-data.pkg" }, new Recorder(Server.Session.Log));

            // "Upgrade returns" comes last because each callback was answered while the client's
            // Upgrade call was still waiting.
            Assert.Equal(new[]
            {
                "RegisterClient installer", "Upgrade swup-6.2.1.pkg,swup-data.pkg",
                "UpgradeProgress 40", "UpgradeProgress 100", "UpgradeCompleted NoErrorReboot", "Upgrade returns",
            }, Server.Session.Log);
        }

        [Fact]
        public void Downgrade()
        {
            IServerSession session = Client.RegisterClient("installer");
            var reply = new Recorder(Server.Session.Log);
            Assert.True(session.IsPreviousVersionAvailable());
            Assert.Equal("6.1.4", session.GetPreviousVersionAvailable());
            session.DowngradeToPreviousVersion(reply);
            Server.Session.Outcome = Result.WrongVersion;
            // One reply object serves both calls. Outcome is changed between them, and the second
            // entry shows it is read at the time of the call.
            session.DowngradeMsPatch(4012, reply);

            Assert.Equal(new[]
            {
                "RegisterClient installer", "DowngradeToPreviousVersion", "UpgradeCompleted NoBackupPresent",
                "DowngradeMsPatch 4012", "UpgradeCompleted WrongVersion",
            }, Server.Session.Log);
        }

        [Fact]
        public void InstalledPatches()
        {
            IServerSession session = Client.RegisterClient("installer");

            Assert.Equal(Server.Session.IxveraPatches, session.GetInstalledIxveraPatches());
            Assert.Equal(Server.Session.MsPatches, session.GetInstalledMsPatches());
        }

        [Fact]
        public void BstConfiguration()
        {
            IBstConfig config = Client.RegisterClient("installer").GetBstConfiguration();
            // The Recorder gets its own list, so reply.Log holds only the callbacks and none of
            // the session's entries.
            var reply = new Recorder(new List<string>());

            Assert.Equal(Server.Session.BstConfig.Modifications, config.GetAvailableBstModifications());
            config.EnableModification(9, reply);
            config.DisableModification(reply);

            Assert.Equal(9, Server.Session.BstConfig.EnabledId);
            // TestBstConfig reports true on enabling and false on disabling, so both boolean
            // values cross the connection.
            Assert.Equal(new[] { "EnableModificationResult True", "DisableModificationResult False" }, reply.Log);
        }

        [Fact]
        public async Task RuInstallationNotifications()
        {
            var listener = new Recorder(new List<string>());
            Client.RegisterClient("installer").SubscribeRuInstallation(listener);

            // The server calls the stored listener. The notification waits for its answer, so the
            // Recorder has logged by the time the task ends.
            await Task.Run(() => Server.Session.RuListener.RuInstallationStarted("RU-0815"));

            Assert.Equal(new[] { "RuInstallationStarted RU-0815" }, listener.Log);
        }

        [Fact]
        public void UpgradeControl()
        {
            ISoftwareUpgradeControl control = Client.RegisterClient("installer").GetSoftwareUpgradeControl();

            control.DisableUsbInstallationOnBoot(true);
            Assert.True(control.IsUsbInstallationOnBootDisabled());
            control.EnableHansiPlastConfirmation(true);
            Assert.True(control.IsHansiPlastConfirmationEnabled());
            // Recovery is expected before HansiPlastConfirm; after it, TestControl would report
            // None.
            Assert.Equal(HansiPlastStatus.Recovery, control.GetHansiPlastStatus());
            Assert.False(control.IsSwupRebootPending());
            control.HansiPlastConfirm();
            Assert.True(control.IsSwupRebootPending());
            Assert.True(control.ForceUsbBoot());
            Assert.True(Server.Session.Control.UsbBootForced);
        }

        [Fact]
        public async Task SecurityPolicyNotifications()
        {
            var listener = new Recorder(new List<string>());
            Client.RegisterClient("installer").GetSoftwareUpgradeControl().SubscriberForSecurityPolicyNotifications(listener);
            var data = new SecurityPolicyData { HansiPlastConfirmationEnabled = true, UsbInstallationOnBootDisabled = false };

            await Task.Run(() => Server.Session.Control.Listener.SecurityPolicyEventHandler(data));

            // Policy holds what the client received, and it is compared by value with what the
            // server sent.
            Assert.Equal(data, listener.Policy);
        }

        [Fact]
        public void ReleasedReferencesDropTheStub()
        {
            IServerSession first = Client.RegisterClient("installer");
            IServerSession session = Client.RegisterClient("installer");
            // Both registrations give back one proxy object; GetOrCreateProxy hands out the live
            // proxy for an id it already holds and raises its count.
            Assert.Same(first, session);

            ((IProxy) session).ReleaseReferences();

            // The server's stub is gone, so the lookup in GetStub fails while Serve handles the
            // call. Serve then closes the connection, and the call ends as on a lost connection.
            Assert.Throws<InvalidOperationException>(() => session.IsUpgradeActive());
            // The missing entry shows the call never reached TestSession.
            Assert.DoesNotContain("IsUpgradeActive", Server.Session.Log);
        }
    }
}
