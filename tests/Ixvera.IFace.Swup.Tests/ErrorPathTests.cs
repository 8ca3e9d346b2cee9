/*
 * The error paths that the library's code has: a lost connection, a call that its
 * stub refuses, and data that can't be decoded.
 */

using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Swup.Tests
{
    /// <summary>
    /// Each test starts connected through ConnectedTest and drives the failure from the client
    /// side. The exception type expected below is the one that Dus.Fatal throws in the stubs.
    /// </summary>
    public class ErrorPathTests : ConnectedTest
    {
        [Fact]
        public void CallWithReturnValueFailsOnLostConnection()
        {
            IServerSession session = Client.RegisterClient("installer");
            // UnregisterServer ends the server's end of the connection, so the session proxy is
            // left on a dead connection.
            SoftwareUpgradeServerConnector.UnregisterServer();

            var error = Assert.Throws<InvalidOperationException>(() => session.GetPreviousVersionAvailable());
            Assert.Contains("The connection was lost unexpectedly", error.Message);
        }

        [Theory]
        [InlineData((int) FunctionID.SOFTWAREUPGRADESERVER__ADD_REF, "ADD_REF should not occur!")]
        [InlineData(999, "Unsupported method: 999")]
        public void RefusedCallEndsTheConnection(int functionId, string message)
        {
            TextWriter standardError = Console.Error;
            var errors = new StringWriter();
            // Console.Error is swapped for a StringWriter because Serve writes the refused call's
            // message there before it closes the connection. The writer is process-wide, so the
            // finally block always puts the old one back.
            Console.SetError(errors);
            try
            {
                ConnectionHandler connection = ((IProxy) Client).GetConnectionHandler();
                // 9 bytes = 4 for the int stub id + 1 for the module byte + 4 for the int function
                // id, with no arguments after them.
                ByteStream call = connection.Allocate(9);
                call.Writer.Write((int) ObjectID.SINGLETON_OBJECT);
                call.Writer.Write(connection.GetModuleId("swup"));
                call.Writer.Write(functionId);

                // Serve closes the connection, and Close completes the waiting call with null.
                // Serve writes the message before it calls Close, so the text is already in errors
                // when Send returns.
                Assert.Null(connection.Send(call, true));
                Assert.Contains(message, errors.ToString());
            }
            finally
            {
                Console.SetError(standardError);
            }
        }
    }

    /// <summary>
    /// Needs no connection: the marshaller reads straight from a reader built in memory.
    /// </summary>
    public class DecodingTests
    {
        [Fact]
        public void BadLengthsAreRejected()
        {
            Assert.Throws<InvalidDataException>(() => PackageListMarshaller.Decode(Data(-1), null));
            // After the values 1 and 50, the stream holds only four more bytes.
            Assert.Throws<InvalidDataException>(() => PackageListMarshaller.Decode(Data(1, 50, 0x61626364), null));
        }

        private static BinaryReader Data(params int[] values)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            Array.ForEach(values, writer.Write);
            // Rewinds to the start; without this the reader would begin at the end of what was
            // written.
            stream.Position = 0;
            return new BinaryReader(stream);
        }
    }
}
