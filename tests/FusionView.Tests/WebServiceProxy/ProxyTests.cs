/*
 * Tests the web service proxy: the value semantics and string forms of ServerViqID, thread safety
 * of the completion events, and the SOAP request that a call writes. The proxy tests reach
 * internals by reflection. The raise helper builds completion event arguments through a non-public
 * constructor and calls the private completion method, so no server is needed. CapturingProxy
 * swaps the outgoing web request for one that keeps the written body and then fails. The last test
 * decodes that body with a serializer built from the method's own SOAP RPC attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.WebServiceProxy
{
    public class ServerViqIDTests
    {
        [Fact]
        public void IdsKeyDictionariesByValueNotVersion()
        {
            ServerViqID camera = ServerViqID.CreateFromShortCameraIdString("001f9200020a-1");
            var names = new Dictionary<ServerViqID, string> { [camera] = "lobby" };

            ServerViqID updated = camera.Clone();
            // Only the version changes. Equality and hashing ignore the version, so the updated ID
            // still finds the dictionary entry.
            updated.SetVersion(camera.GetVersion() + 1);
            Assert.Equal("lobby", names[updated]);
            Assert.True(updated == camera);

            // A clone is a separate object: another channel names another camera.
            ServerViqID other = camera.Clone();
            // Changing channelId on the clone leaves the original untouched, and the two IDs then
            // differ for both equality and dictionary lookup.
            other.channelId = "2";
            Assert.Equal("1", camera.channelId);
            Assert.False(names.ContainsKey(other));
            Assert.True(other != camera);
            // Comparing an ID with null through == gives false rather than throwing.
            Assert.False(camera == null);
        }

        [Fact]
        public void StringFormsReadBackToTheSameId()
        {
            ServerViqID rule = ServerViqID.CreateFromShortCameraIdString("001f9200020a-1");
            rule.objectId = "7";
            // With objectId set, ToString and CreateFromString round-trip the ID, and so do
            // ToStringShort and CreateFromShortCameraIdString.
            Assert.Equal(rule, ServerViqID.CreateFromString(rule.ToString()));
            Assert.Equal(rule, ServerViqID.CreateFromShortCameraIdString(rule.ToStringShort()));
            Assert.Equal("001f9200020a-1", rule.DeviceIdShort);

            // A default-constructed ID and null are both invalid.
            Assert.False(ServerViqID.IsValid(new ServerViqID()));
            Assert.False(ServerViqID.IsValid(null));
            Assert.True(ServerViqID.IsValid(ServerViqID.CreateFromString("null;42")));
        }
    }

    public class FusionServiceTests
    {
        static void raise(FusionService proxy, string operation, object result)
        {
            // The non-public constructor takes the results array, an error, a cancelled flag and a
            // user state; the result goes in slot 0, which is where e.Result comes from.
            object args = typeof(InvokeCompletedEventArgs)
                .GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0]
                .Invoke(new object[] { new object[] { result }, null, false, null });
            // Completion methods are named On<operation>OperationCompleted, so the operation name
            // picks the method.
            typeof(FusionService).GetMethod("On" + operation + "OperationCompleted", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(proxy, new[] { args });
        }

        // Eight threads each add and remove a handler 3000 times at once, then add it 100 more
        // times; a lost update in the compare-and-swap loop changes how often the handler runs.
        static void hammer(Action add, Action remove)
        {
            // All threads are created first, then all started, then all joined, so their loops run
            // at the same time.
            var threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 3000; i++) { add(); remove(); }
                for (int i = 0; i < 100; i++) add();
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
        }

        [Fact]
        public void ConcurrentSubscribersAreAllKept()
        {
            var proxy = new FusionService();
            int groupCalls = 0, focusCalls = 0;
            ServerViqID seen = null;
            addCameraGroupCompletedEventHandler onGroup = (s, e) => { groupCalls++; seen = e.Result; };
            ptzFocusCompletedEventHandler onFocus = (s, e) => focusCalls++;
            // If no update is lost, each event ends up holding 8 × 100 = 800 copies of its
            // handler.
            hammer(() => proxy.addCameraGroupCompleted += onGroup, () => proxy.addCameraGroupCompleted -= onGroup);
            hammer(() => proxy.ptzFocusCompleted += onFocus, () => proxy.ptzFocusCompleted -= onFocus);

            ServerViqID id = ServerViqID.CreateFromString("group;3");
            raise(proxy, "addCameraGroup", id);
            raise(proxy, "ptzFocus", null);
            // One raise runs every kept copy, so each count must be exactly 800.
            Assert.Equal(800, groupCalls);
            Assert.Equal(800, focusCalls);
            // The handler receives the very object that was passed to raise.
            Assert.Same(id, seen);

            // Removing a handler never added changes nothing; removing the rest leaves none.
            proxy.ptzFocusCompleted -= (s, e) => { };
            for (int i = 0; i < 800; i++) proxy.ptzFocusCompleted -= onFocus;
            raise(proxy, "ptzFocus", null);
            Assert.Equal(800, focusCalls);
        }

        // Keeps the request the proxy writes and answers with an empty reply.
        class CapturingProxy : FusionService
        {
            public byte[] Request;
            /// <summary>
            /// Every call the proxy makes goes to a Capture bound to this proxy.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri) { return new Capture(this); }

            class Capture : WebRequest
            {
                readonly CapturingProxy _owner;
                readonly MemoryStream _body = new MemoryStream();
                public Capture(CapturingProxy owner) { _owner = owner; }
                /// <summary>
                /// WebRequest's base members throw NotImplementedException, so each member the
                /// client uses is overridden here.
                /// </summary>
                public override string Method { get; set; }
                public override string ContentType { get; set; }
                public override long ContentLength { get; set; }
                public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
                public override Uri RequestUri => new Uri("http://localhost/");
                public override int Timeout { get; set; }
                /// <summary>
                /// The client writes the SOAP envelope into this memory stream.
                /// </summary>
                public override Stream GetRequestStream() => _body;
                public override WebResponse GetResponse()
                {
                    // The body is saved first and then the call fails, so the test gets the
                    // request without any reply to parse.
                    _owner.Request = _body.ToArray();
                    throw new WebException("no server in tests");
                }
            }
        }

        [Fact]
        public void RequestRoundTripsThroughTheProxysSoapMapping()
        {
            var proxy = new CapturingProxy();
            ServerViqID parent = ServerViqID.CreateFromShortCameraIdString("001f9200020a-1");
            var data = new ServerCameraGroupData { name = "Lobby", description = "ground floor" };
            // The call must fail with the WebException from GetResponse, which is thrown after the
            // request has been captured.
            Assert.Throws<WebException>(() => proxy.addCameraGroup("s1", parent, data));

            MethodInfo method = typeof(FusionService).GetMethod("addCameraGroup");
            var rpc = method.GetCustomAttribute<SoapRpcMethodAttribute>();
            // Each parameter of addCameraGroup becomes a member with its name and type, in
            // declaration order.
            XmlReflectionMember[] members = method.GetParameters()
                .Select(p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType })
                .ToArray();
            // The mapping uses the method's request namespace, a wrapper element and write
            // accessors, as an encoded SOAP RPC request needs.
            XmlMembersMapping mapping = new SoapReflectionImporter()
                .ImportMembersMapping("addCameraGroup", rpc.RequestNamespace, members, true, true);
            var serializer = XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0];

            var reader = XmlReader.Create(new MemoryStream(proxy.Request));
            // This skips to the SOAP Body; ReadStartElement then steps inside it onto the
            // operation element.
            reader.ReadToFollowing("Body", "http://schemas.xmlsoap.org/soap/envelope/");
            reader.ReadStartElement();
            reader.MoveToContent();
            Assert.Equal(rpc.RequestNamespace, reader.NamespaceURI);
            // Deserializing with the SOAP encoding style yields the parameter values in order.
            var values = (object[])serializer.Deserialize(reader, "http://schemas.xmlsoap.org/soap/encoding/");

            Assert.Equal("s1", values[0]);
            // The decoded ID equals the one that was passed, so it survived the SOAP mapping.
            Assert.Equal(parent, values[1]);
            Assert.Equal("Lobby", ((ServerCameraGroupData)values[2]).name);
        }
    }
}
